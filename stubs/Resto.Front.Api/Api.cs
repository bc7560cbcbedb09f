// Stand-in for the iikoFront host's plug-in API (Resto.Front.Api): the services the host hands to a plug-in.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Search;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Devices;
using Resto.Front.Api.Editors;
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    /// <summary> A plug-in the host creates and disposes. </summary>
    public interface IFrontPlugin : IDisposable
    {
    }

    /// <summary> The host's log. </summary>
    public interface ILog
    {
    }

    /// <summary> The host's facts about the plug-in's place. </summary>
    public interface IPluginIntegrationService
    {
        string GetConfigsDirectoryPath();
    }

    /// <summary> The host's data, edits and screen messages. </summary>
    public interface IOperationService
    {
        /// <summary>
        /// Only a few of the host's operations are declared here; the host's IOperationService
        /// offers many more, so code built against this stub sees just this subset.
        /// </summary>
        ICredentials AuthenticateByPin(string pin);
        IOrder GetOrderById(Guid orderId);
        IOrder TryGetOrderById(Guid orderId);
        IReadOnlyList<IOrder> GetOrders(bool includeDeleted = false, bool includeStorned = false);
        string TryGetOrderExternalDataByKey(IOrder order, string key);
        IReadOnlyList<IPaymentType> GetPaymentTypes();
        string GetPaymentSystemKey(IPaymentType paymentType);
        IProduct GetProductById(Guid productId);
        IProduct TryGetProductById(Guid productId);
        IReadOnlyList<IProduct> GetAllProducts();
        IClient TryGetClientById(Guid clientId);
        IReadOnlyList<IClient> SearchClients(ICredentials credentials, string text, SearchType searchType, ClientFields fields);
        void RemoveOrderClient(ICredentials credentials, IOrder order, IClient client);
        IEditSession CreateEditSession();
        ISubmittedEntities SubmitChanges(ICredentials credentials, IEditSession editSession);
        void TryEditCurrentOrder(Action<(IOrder order, IOperationService operationService, IViewManager viewManager)> edit);
        IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor processor);
        void AddErrorMessage(string message, string source, TimeSpan? timeout);
        void AddNotificationMessage(string message, string source, TimeSpan? timeout);
        void AddWarningMessage(string message, string source, TimeSpan? timeout);
    }

    /// <summary> The host's events. </summary>
    public interface INotificationService
    {
        IObservable<EntityChangedEventArgs<IOrder>> OrderChanged { get; }
        IObservable<EntityChangedEventArgs<IDeliveryOrder>> DeliveryOrderChanged { get; }
        IObservable<(IOrder order, IUser user, IViewManager viewManager)> BeforeDeleteOrder { get; }
        IObservable<(IOrder order, Guid orderId, IUser user)> OrderStorned { get; }
        IObservable<(IOrder order, IPointOfSale pos, IOperationService operationService, IViewManager viewManager, INavigatingToPaymentScreenOperationContext context)> NavigatingToPaymentScreen { get; }
    }

    /// <summary> What the host sets before it creates the plug-in. </summary>
    public static class PluginContext
    {
        /// <summary>
        /// ILog here declares no members, unlike the host's log, which offers writing methods such
        /// as Info, Warn and Error, so nothing can be logged through this stub.
        /// </summary>
        public static ILog Log { get; internal set; }
        public static IOperationService Operations { get; internal set; }
        public static IServiceProvider Services { get; internal set; }
        public static INotificationService Notifications { get; internal set; }
        public static IPluginIntegrationService Integration { get; internal set; }
    }
}

namespace Resto.Front.Api.Attributes.JetBrains
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class UsedImplicitlyAttribute : Attribute
    {
    }
}

namespace Resto.Front.Api.UI
{
    /// <summary> The host's dialogs. </summary>
    public interface IViewManager
    {
        void ShowErrorPopup(string message);
        bool ShowYesNoPopup(string title, string message);
        /// <returns> The text typed, null when cancelled </returns>
        string ShowKeyboard(string title, string initialText, int maxTextLength);
    }
}

namespace Resto.Front.Api.OperationContexts
{
    public interface INavigatingToPaymentScreenOperationContext
    {
    }
}

namespace Resto.Front.Api.Exceptions
{
    public class EntityAlreadyInUseException : Exception
    {
        public EntityAlreadyInUseException(string message) : base(message) { }
    }

    public class EntityNotFoundException : Exception
    {
        public EntityNotFoundException(string message) : base(message) { }
    }

    public class ConstraintViolationException : Exception
    {
        public ConstraintViolationException(string message) : base(message) { }
    }

    public class LicenseRestrictionException : Exception
    {
        public LicenseRestrictionException(string message) : base(message) { }
    }
}
