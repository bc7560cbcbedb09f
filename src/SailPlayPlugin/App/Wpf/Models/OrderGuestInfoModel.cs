/*
 * Drives the guest-information screen for a single order. It loads the guest's checkin data for
 * that order and shows contact details and balance. It also lets the cashier apply a promocode or
 * a points write-off before going on to payment. The constructor does the required loading inside
 * RunLoadingOperation, then starts a chain of background loaders for tags, product and action
 * collections, privileges and two paged histories. Four visibility properties act as tabs: making
 * one visible collapses the other three, and the promocode and points state is written back to the
 * order through OperationService.
 */
using Awesome.Iiko.SailPlayClients;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;
using SailPlayPlugin.App.Extensions;
using SailPlayPlugin.App.Extensions.Order;
using SailPlayPlugin.App.Helpers;
using SailPlayPlugin.App.Models;
using SailPlayPlugin.App.Wpf.Base;
using SailPlayPlugin.App.Wpf.Views;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace SailPlayPlugin.App.Wpf.Models
{
    /// <summary>
    /// Модель окна предзаказа
    /// </summary>
    public class OrderGuestInfoModel : BaseModel
    {
        #region Не связанные поля, но используемые в модели

        /// <summary>
        /// Менеджер окон
        /// </summary>
        private IViewManager _viewManager;

        #endregion

        /// <summary>
        /// Обработчик ошибки инициализации
        /// </summary>
        private Action<Exception> _onError;

        #region Binding's objects

        /// <summary>
        /// Информация о госте
        /// </summary>
        private Visibility _guestInfoVisibility;

        /// <summary>
        /// Номер вьюшки истории заказов
        /// </summary>
        private int _ordersHistoryIndexView;

        /// <summary>
        /// Видимость истории заказов
        /// </summary>
        private Visibility _ordersHistoryVisibility;

        /// <summary>
        /// История заказов
        /// </summary>
        private List<OrderHistory> _ordersHistoryList;

        /// <summary>
        /// Вьюшка истории заказов
        /// </summary>
        private ObservableCollection<OrderHistory> _ordersHistoryView;

        /// <summary>
        /// Номер вьюшки истории баллов
        /// </summary>
        private int _pointsHistoryIndexView;

        /// <summary>
        /// Видимость истории баллов
        /// </summary>
        private Visibility _pointsHistoryVisibility;

        /// <summary>
        /// История баллов
        /// </summary>
        private List<PointsHistory> _pointsHistoryList;

        /// <summary>
        /// Вьюшка истории баллов
        /// </summary>
        private ObservableCollection<PointsHistory> _pointsHistoryView;

        /// <summary>
        /// Видимость привилегий
        /// </summary>
        private Visibility _privilegeVisibility;

        /// <summary>
        /// Колекция привелегий
        /// </summary>
        private ObservableCollection<PrivilegeItem> _privilegeItemCollection;

        /// <summary>
        /// Телефон клиента
        /// </summary>
        private string _phone;

        /// <summary>
        /// Имя клиента
        /// </summary>
        private string _name;

        /// <summary>
        /// Теги клиента
        /// </summary>
        private string _tags;

        /// <summary>
        /// Количество бонусов для списания
        /// </summary>
        private int _points;

        /// <summary>
        /// Максимальное количество бонусов для списания
        /// </summary>
        private int _pointsMax;

        /// <summary>
        /// Баланс клиента
        /// </summary>
        private int _balance;

        /// <summary>
        /// Состояние бонусов для списания
        /// </summary>
        private bool _isPointsActivated;

        /// <summary>
        /// Состояние промокода
        /// </summary>
        private bool _isPromocodeActivated;

        /// <summary>
        /// Доступность списания баллов
        /// </summary>
        private Visibility _enabledBonusWriteOff;

        /// <summary>
        /// Информация о госте
        /// </summary>
        public CheckinData CheckinData { get; private set; }

        #endregion

        #region Data collections

        /// <summary>
        /// Промокод
        /// </summary>
        private string _promocode = string.Empty;

        /// <summary>
        /// Клиринг входящего ввода для промокода
        /// </summary>
        private bool _clear;

        /// <summary>
        /// Коллекция блюд "Часто заказывают"
        /// </summary>
        private ObservableCollection<Product> _favoriteProductCollection;

        /// <summary>
        /// Коллекция блюд "Попробуйте"
        /// </summary>
        private ObservableCollection<Product> _recommendationProductCollection;

        /// <summary>
        /// Коллекция блюд "Бонусные блюда"
        /// </summary>
        private ObservableCollection<Product> _bonusProductCollection;

        /// <summary>
        /// Коллекция акций
        /// </summary>
        private ObservableCollection<MarketingAction> _personalActionCollection;

        /// <summary>
        /// Коллекция блюд "Часто заказывают"
        /// </summary>
        public ObservableCollection<Product> FavoriteProductCollection
        {
            get
            {
                return _favoriteProductCollection;
            }
            set
            {
                // Every assigned collection is first padded or cut to exactly three items. The
                // helper always builds a new collection, so the reference check below normally
                // passes and notifications fire on every assignment.
                var actualValue = GetValideFavoriteProductCollection(value);
                if (actualValue != _favoriteProductCollection)
                {
                    _favoriteProductCollection = actualValue;
                    OnPropertyChanged(nameof(FavoriteProductCollection));
                    // The "...Empty" property is notified by name together with the collection, so
                    // anything bound to it re-reads its value whenever the collection is replaced.
                    OnPropertyChanged("IsFavoriteProductCollectionEmpty");
                }
            }
        }

        /// <summary>
        /// Коллекция блюд "Попробуйте"
        /// </summary>
        public ObservableCollection<Product> RecommendationProductCollection
        {
            get
            {
                return _recommendationProductCollection;
            }
            set
            {
                // Uses the same three-item normalisation as the favourites list. For example, a
                // source with one product becomes that product plus two placeholder entries whose
                // Name is null.
                var actualValue = GetValideRecommendationProductCollection(value);
                if (actualValue != _recommendationProductCollection)
                {
                    _recommendationProductCollection = actualValue;
                    OnPropertyChanged(nameof(RecommendationProductCollection));
                    OnPropertyChanged("IsRecommendationProductCollectionEmpty");
                }
            }
        }

        /// <summary>
        /// Коллекция блюд "Бонусные блюда"
        /// </summary>
        public ObservableCollection<Product> BonusProductCollection
        {
            get
            {
                return _bonusProductCollection;
            }
            set
            {
                // Bonus products go through the recommendation helper, so they are also normalised
                // to exactly three entries with null-named placeholders.
                var actualValue = GetValideRecommendationProductCollection(value);
                if (actualValue != _bonusProductCollection)
                {
                    _bonusProductCollection = actualValue;
                    OnPropertyChanged(nameof(BonusProductCollection));
                    OnPropertyChanged("IsBonusProductCollectionEmpty");
                }
            }
        }

        /// <summary>
        /// Коллекция персональных акций
        /// </summary>
        public ObservableCollection<MarketingAction> PersonalActionCollection
        {
            get
            {
                return _personalActionCollection;
            }
            set
            {
                // Personal actions are normalised to three entries as well, padded with
                // MarketingAction items whose Description is null.
                var actualValue = GetValidePersonalActionCollection(value);
                if (actualValue != _personalActionCollection)
                {
                    _personalActionCollection = actualValue;
                    OnPropertyChanged(nameof(PersonalActionCollection));
                    OnPropertyChanged("IsPersonalActionCollectionEmpty");
                }
            }
        }

        #endregion

        #region Data for command request constraints

        /// <summary>
        /// Доступность перехода к началу истории заказов
        /// </summary>
        public bool IsFirstOrdersHistoryView
        {
            get
            {
                try
                {
                    // Page 0 is the first page, so moving back is possible only from page 1
                    // onward.
                    return OrdersHistoryIndexView > 0;
                }
                catch (Exception ex)
                {
                    Log.Information(ex, ex.Message);
                    return false;
                }
            }
        }

        /// <summary>
        /// Доступность перехода к концу истории заказов
        /// </summary>
        public bool IsLastOrdersHistoryView
        {
            get
            {
                try
                {
                    // A null history list counts as empty.
                    var count = _ordersHistoryList?.Count ?? 0;
                    // Pages hold 7 entries, and the last page index is (count - 1) / 7 with
                    // integer division. For example, 15 entries give 14 / 7 = 2, so pages 0, 1 and
                    // 2 exist and moving forward is allowed from pages 0 and 1. With 0 entries, -1
                    // / 7 truncates to 0 and the result is false.
                    return OrdersHistoryIndexView < (count - 1) / 7;
                }
                catch (Exception ex)
                {
                    Log.Information(ex, ex.Message);
                    return false;
                }
            }
        }

        /// <summary>
        /// Доступность перехода к началу истории баллов
        /// </summary>
        public bool IsFirstPointsHistoryView
        {
            get
            {
                try
                {
                    return PointsHistoryIndexView > 0;
                }
                catch (Exception ex)
                {
                    Log.Information(ex, ex.Message);
                    return false;
                }
            }
        }

        /// <summary>
        /// Доступность перехода к концу истории баллов
        /// </summary>
        public bool IsLastPointsHistoryView
        {
            get
            {
                try
                {
                    // Uses the same paging arithmetic as the order history: 7 entries per page,
                    // last page (count - 1) / 7. For example, 7 entries give last page 0, while 8
                    // entries give last page 1.
                    var count = _pointsHistoryList?.Count ?? 0;
                    return PointsHistoryIndexView < (count - 1) / 7;
                }
                catch (Exception ex)
                {
                    Log.Information(ex, ex.Message);
                    return false;
                }
            }
        }

        #endregion

        #region Binding's properties

        /// <summary>
        /// Телефон клиента
        /// </summary>
        public string Phone
        {
            get
            {
                return _phone;
            }
            set
            {
                if (_phone != value)
                {
                    _phone = value;
                    OnPropertyChanged(nameof(Phone));
                }
            }
        }

        /// <summary>
        /// Имя клиента
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        /// <summary>
        /// Теги клиента
        /// </summary>
        public string Tags
        {
            get
            {
                return _tags;
            }
            set
            {
                if (_tags != value)
                {
                    _tags = value;
                    OnPropertyChanged(nameof(Tags));
                }
            }
        }

        /// <summary>
        /// Промокод
        /// </summary>
        public string Promocode
        {
            get
            {
                return _promocode;
            }
            set
            {
                // _clear is raised when the previous assignment contained a newline, so this
                // branch handles the first input after that. It deactivates the current code
                // first, and that clears its data from the order through the IsPromocodeActivated
                // setter.
                if (_clear)
                {
                    IsPromocodeActivated = false;

                    if (_promocode?.Length > 0)
                    {
                        // The previous code's text is removed from the incoming value so only
                        // newly typed characters remain. For example, old "ABC" and incoming
                        // "ABCX" leave "X". When there was no previous code, the incoming value is
                        // not stored at all.
                        _promocode = (value ?? "").Replace(_promocode, string.Empty);
                    }

                    _clear = false;
                }
                else if ((value ?? "").Contains("\n"))
                {
                    // A newline ends input. The value itself is not stored; the flag is raised for
                    // the next assignment, and PromocodeActivate works with the code already held
                    // in _promocode.
                    _clear = true;
                    PromocodeActivate();
                }
                else
                {
                    _promocode = value;
                }

                // Notification fires on every assignment, including the newline and clearing
                // paths. This makes the bound field re-read the stored code rather than keep what
                // was typed.
                OnPropertyChanged(nameof(Promocode));
            }
        }

        /// <summary>
        /// Количество бонусов для списания
        /// </summary>
        public int Points
        {
            get
            {
                return _points;
            }
            set
            {
                if (_points != value)
                {
                    _points = value;
                    OnPropertyChanged(nameof(Points));
                }

                // Any assignment, even of an unchanged number, drops the activated state, so the
                // write-off must be activated again after the amount is edited.
                IsPointsActivated = false;
            }
        }

        /// <summary>
        /// Баланс клиента
        /// </summary>
        public int Balance
        {
            get
            {
                return _balance;
            }
            set
            {
                if (_balance != value)
                {
                    _balance = value;
                    OnPropertyChanged(nameof(Balance));
                }
            }
        }

        /// <summary>
        /// Состояние бонусов для списания
        /// </summary>
        public bool IsPointsActivated
        {
            get
            {
                return _isPointsActivated;
            }
            set
            {
                if (_isPointsActivated != value)
                {
                    _isPointsActivated = value;
                    OnPropertyChanged(nameof(IsPointsActivated));
                }
            }
        }

        /// <summary>
        /// Состояние промокода
        /// </summary>
        public bool IsPromocodeActivated
        {
            get
            {
                return _isPromocodeActivated;
            }
            set
            {
                if (_isPromocodeActivated != value)
                {
                    _isPromocodeActivated = value;
                    OnPropertyChanged(nameof(IsPromocodeActivated));
                }

                // The order is fetched on every assignment. Assigning false, even when the flag
                // was already false, removes promocode data from the order through
                // ClearPromocodeData.
                var order = OperationService.GetOrderById(OrderId);
                if (!_isPromocodeActivated)
                {
                    order.ClearPromocodeData(OperationService);
                }
            }
        }

        /// <summary>
        /// Доступность списания баллов
        /// </summary>
        public Visibility EnabledBonusWriteOff
        {
            get
            {
                return _enabledBonusWriteOff;
            }
            set
            {
                if (_enabledBonusWriteOff != value)
                {
                    _enabledBonusWriteOff = value;
                    OnPropertyChanged(nameof(EnabledBonusWriteOff));
                }
            }
        }

        /// <summary>
        /// Информация о госте
        /// </summary>
        public Visibility GuestInfoVisibility
        {
            get
            {
                return _guestInfoVisibility;
            }
            set
            {
                if (_guestInfoVisibility != value)
                {
                    _guestInfoVisibility = value;
                    OnPropertyChanged(nameof(GuestInfoVisibility));
                }

                // Если видимо GuestInfo - то остальные вьюшки скрываем
                if (_guestInfoVisibility == Visibility.Visible)
                {
                    // Only a Visible value triggers this block, and the Collapsed assignments
                    // below do not trigger it again. Showing one tab therefore hides the other
                    // three without looping.
                    PointsHistoryVisibility = Visibility.Collapsed;
                    OrdersHistoryVisibility = Visibility.Collapsed;
                    PrivilegeVisibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Номер вьюшки истории заказов
        /// </summary>
        public int OrdersHistoryIndexView
        {
            get
            {
                return _ordersHistoryIndexView;
            }
            private set
            {
                try
                {
                    if (_ordersHistoryIndexView != value)
                    {
                        _ordersHistoryIndexView = value;
                        OnPropertyChanged(nameof(OrdersHistoryIndexView));
                    }

                    // Turns the page number into a starting offset at 7 entries per page; for
                    // example, page 2 starts at entry 14.
                    var index = value * 7;
                    var count = _ordersHistoryList?.Count ?? 0;
                    // The last page may be short: with 15 entries, page 2 takes 15 - 14 = 1 entry,
                    // while earlier pages take 7.
                    var stepCount = (count - index) > 7
                        ? 7
                        : count - index;
                    // A null list yields an empty page. A negative page, or one past the end of
                    // the list, makes GetRange throw. Those exceptions are swallowed below, so
                    // OrdersHistoryView keeps its previous slice while the stored index has
                    // already changed.
                    var range = _ordersHistoryList?.GetRange(index, stepCount) ?? Enumerable.Empty<OrderHistory>().ToList();
                    // The slice is rebuilt even when the index did not change. Assigning the same
                    // page after replacing _ordersHistoryList therefore refreshes the view, which
                    // LoadOrderHistory uses by setting page 0 twice.
                    OrdersHistoryView = new ObservableCollection<OrderHistory>(range);
                }
                catch (ArgumentOutOfRangeException)
                {
                }
                catch (ArgumentException)
                {
                }
            }
        }

        /// <summary>
        /// Видимость истории заказов
        /// </summary>
        public Visibility OrdersHistoryVisibility
        {
            get
            {
                return _ordersHistoryVisibility;
            }
            set
            {
                if (_ordersHistoryVisibility != value)
                {
                    _ordersHistoryVisibility = value;
                    OnPropertyChanged(nameof(OrdersHistoryVisibility));
                }

                // Если видимо OrderHistory - то остальные вьюшки скрываем
                if (_ordersHistoryVisibility == Visibility.Visible)
                {
                    PointsHistoryVisibility = Visibility.Collapsed;
                    GuestInfoVisibility = Visibility.Collapsed;
                    PrivilegeVisibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Вьюшка истории заказов
        /// </summary>
        public ObservableCollection<OrderHistory> OrdersHistoryView
        {
            get
            {
                return _ordersHistoryView;
            }
            private set
            {
                if (_ordersHistoryView != value)
                {
                    _ordersHistoryView = value;
                    OnPropertyChanged(nameof(OrdersHistoryView));
                }
            }
        }

        /// <summary>
        /// Номер вьюшки истории баллов
        /// </summary>
        public int PointsHistoryIndexView
        {
            get
            {
                return _pointsHistoryIndexView;
            }
            private set
            {
                try
                {
                    if (_pointsHistoryIndexView != value)
                    {
                        _pointsHistoryIndexView = value;
                        OnPropertyChanged(nameof(PointsHistoryIndexView));
                    }

                    // Points history pages work like the order history: offset value * 7, at most
                    // 7 entries, an empty page for a null list, and out-of-range pages swallowed
                    // while the previous view stays.
                    var index = value * 7;
                    var count = _pointsHistoryList?.Count ?? 0;
                    var stepCount = (count - index) > 7
                        ? 7
                        : count - index;
                    var range = _pointsHistoryList?.GetRange(index, stepCount) ?? Enumerable.Empty<PointsHistory>().ToList();
                    // Rebuilt even for an unchanged index, so LoadPointsHistory can refresh the
                    // view by assigning page 0 again.
                    PointsHistoryView = new ObservableCollection<PointsHistory>(range);
                }
                catch (ArgumentOutOfRangeException)
                {
                }
                catch (ArgumentException)
                {
                }
            }
        }

        /// <summary>
        /// Видимость истории баллов
        /// </summary>
        public Visibility PointsHistoryVisibility
        {
            get
            {
                return _pointsHistoryVisibility;
            }
            set
            {
                if (_pointsHistoryVisibility != value)
                {
                    _pointsHistoryVisibility = value;
                    OnPropertyChanged(nameof(PointsHistoryVisibility));
                }

                // Если видимо PointsHistory - то остальные вьюшки скрываем
                if (_pointsHistoryVisibility == Visibility.Visible)
                {
                    OrdersHistoryVisibility = Visibility.Collapsed;
                    GuestInfoVisibility = Visibility.Collapsed;
                    PrivilegeVisibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Вьюшка истории баллов
        /// </summary>
        public ObservableCollection<PointsHistory> PointsHistoryView
        {
            get
            {
                return _pointsHistoryView;
            }
            private set
            {
                if (_pointsHistoryView != value)
                {
                    _pointsHistoryView = value;
                    OnPropertyChanged(nameof(PointsHistoryView));
                }
            }
        }

        /// <summary>
        /// Видимость привилегий
        /// </summary>
        public Visibility PrivilegeVisibility
        {
            get
            {
                return _privilegeVisibility;
            }
            set
            {
                if (_privilegeVisibility != value)
                {
                    _privilegeVisibility = value;
                    OnPropertyChanged(nameof(PrivilegeVisibility));
                }

                // Если видимы привилегии - то остальные вьюшки скрываем
                if (_privilegeVisibility == Visibility.Visible)
                {
                    PointsHistoryVisibility = Visibility.Collapsed;
                    OrdersHistoryVisibility = Visibility.Collapsed;
                    GuestInfoVisibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Коллекция привелегий
        /// </summary>
        public ObservableCollection<PrivilegeItem> PrivilegeItemCollection
        {
            get
            {
                return _privilegeItemCollection;
            }
            private set
            {
                if (_privilegeItemCollection != value)
                {
                    _privilegeItemCollection = value;
                    OnPropertyChanged(nameof(PrivilegeItemCollection));
                }
            }
        }

        #endregion

        #region Services

        /// <summary>
        /// Сервис операций
        /// </summary>
        public IOperationService OperationService { get; private set; }

        /// <summary>
        /// Идентификатор заказа
        /// </summary>
        public Guid OrderId { get; private set; }

        #endregion

        #region Constructors and destructors

        /// <summary>
        /// Конструктор
        /// </summary>
        public OrderGuestInfoModel()
        {
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        public OrderGuestInfoModel(Guid orderId, IViewManager viewManager, IOperationService operationService, Action<Exception> onError)
        {
            // Everything below runs inside RunLoadingOperation from BaseModel. Required data is
            // loaded first, and a failure there returns to the action selector. The secondary
            // loading chain is started afterwards in either case.
            RunLoadingOperation(() =>
            {
                try
                {
                    #region Binding's objects and services

                    // These are assigned before anything else because the setters, loaders and
                    // GoToBack read OrderId, OperationService, _viewManager and _onError.
                    OrderId = orderId;
                    _viewManager = viewManager;
                    OperationService = operationService;
                    _onError = onError;

                    // The guest-info tab is shown first, which collapses the history and privilege
                    // tabs.
                    GuestInfoVisibility = Visibility.Visible;
                    SetLoadingMessage(CultureHelper.GetCultureString("string_get_guest_data"));
                    // CheckinData is taken from the order once here and shared by LoadUserInfo and
                    // every background loader. An exception here skips the rest of this block and
                    // leads to GoToBack.
                    CheckinData = OperationService.GetOrderById(OrderId).GetCheckinData();
                    LoadUserInfo();
                    
                    #endregion

                    #region Load Promocode and BonusesPoints

                    // The order is fetched again, this time with TryGetOrderById, to read the
                    // promocode stored on it.
                    var order = operationService.TryGetOrderById(orderId);

                    // The stored code passes through the Promocode setter, so it is kept as-is
                    // unless it contains a newline.
                    Promocode = order.GetPromocodeData();
                    // The activation state mirrors whether the order already had a code. When it
                    // had none, assigning false also clears promocode data on the order.
                    IsPromocodeActivated = !string.IsNullOrWhiteSpace(Promocode);

                    #endregion

                    #region Load Points

                    // The points write-off always starts inactive when the window opens.
                    IsPointsActivated = false;

                    // With write-off disabled in the SailPlay config, _pointsMax is never loaded
                    // and stays 0. PointsActivate then uses 0 as the limit.
                    if (PluginContext.SailPlayConfig.EnabledBonusWriteOff)
                    {
                        SetLoadingMessage(CultureHelper.GetCultureString("string_get_redeemed_points"));
                        // Loads the maximum points for the order and pre-fills Points with it. For
                        // example, a limit of 150 and the initial Points of 0 give Points = 150.
                        LoadPointsMax();
                        EnabledBonusWriteOff = Visibility.Visible;
                    }
                    else
                    {
                        EnabledBonusWriteOff = Visibility.Collapsed;
                    }

                    #endregion
                }
                catch (Exception ex)
                {
                    // A failure in the required loading is logged, and the user is sent back to
                    // the action selector for this order.
                    Log.Error(ex, ex.Message);
                    GoToBack();
                }
                finally
                {
                    // The loading message is cleared whether or not the required data loaded.
                    ClearLoadingMessage();
                }

                #region Load non basic information

                try
                {
                    // Each ContinueWith starts the next loader once the previous delegate has
                    // returned its task. For these async methods that happens at their first
                    // await, so later loads may overlap earlier ones. Continuations also run after
                    // an earlier step faulted, and each loader catches and logs its own errors.
                    Task
                    .Run(LoadUserTags)
                    .ContinueWith(LoadFavoriteProductCollection)
                    .ContinueWith(LoadRecommendationProductCollection)
                    .ContinueWith(LoadBonusProductCollection)
                    .ContinueWith(LoadPersonalActionCollection)
                    .ContinueWith(PrivilegeLoad)
                    .ContinueWith(LoadOrderHistory)
                    .ContinueWith(LoadPointsHistory);
                }
                catch (Exception ex)
                {
                    // Only exceptions thrown while building the chain land here; failures inside
                    // the loaders are handled within each loader.
                    Log.Error(ex, "Loading secondary data failed: {ErrorMessage}", ex.Message);
                }

                #endregion
            });
        }

        #endregion

        #region public methody

        /// <summary>
        /// Добавление продукта под текущий заказ
        /// </summary>
        public void AddProduct(string productId)
        {
            RunLoadingOperation(() =>
            {
                // Without an OperationService, as with the parameterless constructor, the call
                // does nothing.
                if (OperationService == null)
                {
                    return;
                }

                // The parse result is ignored, so an unparsable id reaches
                // AddSailPlayPreferenceProduct as Guid.Empty.
                Guid.TryParse(productId, out var pid);

                OperationService
                    .GetOrderById(OrderId)
                    .AddSailPlayPreferenceProduct(pid, OperationService);
            });
        }

        /// <summary>
        /// Проверка возможности добавить продукт под текущий заказ
        /// </summary>
        public bool CanAddProduct(string productId)
        {
            try
            {
                if (OperationService == null)
                {
                    return false;
                }

                // As in AddProduct, an unparsable id is not rejected and is looked up as
                // Guid.Empty.
                Guid.TryParse(productId, out var pid);

                // The product lookup goes through PluginContext.Operations rather than
                // OperationService; OperationService is only checked for null above.
                var product = PluginContext.Operations.TryGetProductById(pid);

                // Returns true only for an existing, active product; a missing product or any
                // exception gives false.
                return product != null
                    ? product.IsActive
                    : false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Переход к предыдущей вьюшке транзакции
        /// </summary>
        public void GoToBack()
        {
            try
            {
                // Replaces the current view in the plugin's view session with the action selector
                // for the same order. It passes on the same view manager, operation service and
                // error callback.
                PluginContext.ViewSession.ShowView(() => ActionSelectorView.Generator(OrderId, _viewManager, OperationService, _onError));
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
            }
        }

        /// <summary>
        /// Закрытие PopUp окна
        /// </summary>
        public void ClosePopUp()
        {
            try
            {
                // The error callback receives an OperationCanceledException, which separates a
                // user cancel from a load failure. The window is closed in finally even if the
                // callback throws.
                _onError?.Invoke(new OperationCanceledException());
            }
            finally
            {
                // Close runs through the window's Dispatcher, so it executes on the window's
                // thread whichever thread calls this method.
                ViewModel.Window.Dispatcher.Invoke(() => ViewModel.Window.Close());
            }
        }

        /// <summary>
        /// Переход к экрану проверки sms и оплаты
        /// </summary>
        public void GoToPaymentEditor()
        {
            RunLoadingOperation(() =>
            {
                try
                {
                    // The checkin data is read from the order again here instead of using the
                    // CheckinData loaded in the constructor.
                    var order = OperationService.GetOrderById(OrderId);

                    #region Sms verification

                    var checkinData = order.GetCheckinData();

                    if (checkinData.IsNeedSmsVerification)
                    {
                        try
                        {
                            // Сворачиваем окно работа с плагином
                            ViewModel.Window.Dispatcher.Invoke(() =>
                            {
                                // The plugin window is minimised while the SMS dialog is shown and
                                // restored in the finally below, whatever the outcome.
                                ViewModel.Window.WindowState = WindowState.Minimized;
                            });

                            // The dialog reports its result only through the callback. If the
                            // callback is never invoked with true, the flag stays false and
                            // payment does not continue.
                            bool isSmsCorrect = false;

                            SmsKeyboardView
                                .Generator(Phone, _viewManager, (isCorrect) => isSmsCorrect = isCorrect)
                                .ShowDialog();

                            // Проверка что смс прошло так что продолжаем работать
                            if (!isSmsCorrect)
                            {
                                // On an unconfirmed code the error is shown and the method returns
                                // before any calculation or discount. The finally still restores
                                // the window.
                                OperationService.AddErrorMessage(CultureHelper.GetCultureString("string_sms_code_was_not_confirmed_for_payment_you_need_to_confirm"));
                                return;
                            }
                        }
                        finally
                        {
                            // Возвращаем окно работы с плагином
                            ViewModel.Window.Dispatcher.Invoke(() =>
                            {
                                // The window is restored on both paths: after a confirmed code,
                                // and after the early return for an unconfirmed one.
                                ViewModel.Window.WindowState = WindowState.Normal;
                            });
                        }
                    }

                    #endregion

                    // Синхронизация всех скидок SailPlay
                    SetLoadingMessage(CultureHelper.GetCultureString("string_calculation_of_promotions_for_order"));
                    // SailPlay promotions for the order are recalculated, through the view manager
                    // and with the plugin window passed in, before the discount below is applied.
                    _viewManager.ShowRetryCalcIfError(OperationService, order, ViewModel.Window);

                    // Обработка заказа в SailPlay (применение всех скидок)
                    SetLoadingMessage(CultureHelper.GetCultureString("string_apply_promotions_to_an_order"));
                    // Points are written off only when the write-off was activated; otherwise 0 is
                    // passed as the amount.
                    order.AddSailPlayDiscount(
                        IsPointsActivated ? Points : 0,
                        OperationService);

                    try
                    {
                        // The model is disposed before the window closes, and the window is closed
                        // even if Dispose throws.
                        Dispose();
                    }
                    finally
                    {
                        // Закрываем окно
                        ViewModel.Window.Dispatcher.Invoke(() =>
                        {
                            ViewModel.Window.Close();
                        });
                    }
                }
                catch (InvalidOperationException ex)
                {
                    // Only InvalidOperationException is caught here and logged at information
                    // level. Any other exception leaves the lambda and goes to
                    // RunLoadingOperation.
                    Log.Information(ex.Message);
                }
            });
        }

        /// <summary>
        /// Показ клавиатуры для указания бонусного списания
        /// </summary>
        public void ShowPointsKeyboard()
        {
            try
            {
                // The keyboard is pre-filled with the current amount. Its text is parsed as an int
                // and assigned through Points, which also deactivates the write-off.
                Points = int.Parse(
                    KeyboardHelper.ShowKeyboard(
                        _viewManager,
                        ViewModel.Window,
                        CultureHelper.GetCultureString("string_enter_number_of_points_to_be_redeemed"),
                        Points.ToString(),
                        6
                    )
                );
            }
            catch (FormatException)
            {
                // Non-numeric input, such as empty text, resets the amount to 0 rather than
                // keeping the previous value.
                Points = 0;
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                // Other failures are logged and also reset the amount to 0. Examples are null text
                // from the keyboard or a number outside the int range, which raises
                // OverflowException.
                Points = 0;
            }
        }

        /// <summary>
        /// Показ клавиатуры для указания промокода
        /// </summary>
        public void ShowPromocodeKeyboard()
        {
            try
            {
                // The keyboard result goes through the Promocode setter, so a result containing a
                // newline triggers activation instead of being stored.
                Promocode = KeyboardHelper
                    .ShowKeyboard(
                        _viewManager,
                        ViewModel.Window,
                        CultureHelper.GetCultureString("string_enter_promo_code"),
                        Promocode,
                        12);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
            }
        }

        /// <summary>
        /// Активация бонусного списания
        /// </summary>
        public void PointsActivate()
        {
            RunLoadingOperation(() =>
            {
                // The limit is checked only when switching on. For example, with _pointsMax 150
                // and Points 200, an error is shown and Points becomes 150, and the toggle below
                // then activates the write-off with 150.
                if (!IsPointsActivated && Points > _pointsMax)
                {
                    OperationService.AddErrorMessage(
                        string.Format(
                            CultureHelper.GetCultureString("string_it_is_not_possible_to_write_off_more_points_for_order"),
                            _pointsMax));

                    // Assigning Points sets IsPointsActivated back to false, so the toggle below
                    // still ends in true.
                    Points = _pointsMax;
                }

                // Switching off only flips the flag; the amount stays for the next activation.
                IsPointsActivated = !IsPointsActivated;
            });
        }

        /// <summary>
        /// Сброс бонусного списания
        /// </summary>
        public void ClearPoints()
        {
            // Leaves the amount at 0 and the write-off inactive, so GoToPaymentEditor passes 0
            // points.
            Points = 0;
            IsPointsActivated = false;
        }

        /// <summary>
        /// Активация промокода
        /// </summary>
        public void PromocodeActivate()
        {
            RunLoadingOperation(() =>
            {
                // Each call toggles the code. When a code is active it is switched off below, and
                // the IsPromocodeActivated setter then clears its data from the order.
                var order = OperationService.GetOrderById(OrderId);

                if (!IsPromocodeActivated)
                {
                    #region Set guest promocode

                    // A missing or blank phone is sent to the promocode check as null.
                    var phone = order.GetCheckinData()?.UserPhone;
                    phone = string.IsNullOrWhiteSpace(phone)
                        ? null
                        : phone;

                    SetLoadingMessage(CultureHelper.GetCultureString("string_request_for_information_by_promo_code"));

                    // If the check fails, the method returns with the code still inactive and
                    // nothing written to the order.
                    if (PromocodeHelper.CheckPromocode(Promocode, phone))
                    {
                        SetLoadingMessage(CultureHelper.GetCultureString("string_application_of_promo_code"));
                        // The code is stored on the order only after a passing check and before
                        // the flag is turned on.
                        order.SetPromocodeData(Promocode, OperationService);
                    }
                    else return;

                    #endregion
                }

                IsPromocodeActivated = !IsPromocodeActivated;
            });
        }

        /// <summary>
        /// Сброс к началу
        /// </summary>
        public void RemovePromocode()
        {
            // Deactivation goes through the setter, so the order's promocode data is cleared
            // before the text is emptied.
            if (IsPromocodeActivated)
            {
                IsPromocodeActivated = false;
            }

            // Goes through the Promocode setter. If a newline was entered just before, this
            // assignment takes the clearing branch and still leaves no code text.
            Promocode = string.Empty;
        }

        /// <summary>
        /// Переход к вьюшке с информацией о карте гостя
        /// </summary>
        public void GuestInfoSelect()
        {
            // Makes the guest-info tab visible, which collapses the history and privilege tabs.
            GuestInfoVisibility = Visibility.Visible;
        }

        /// <summary>
        /// Переход к вьюшке с историей заказов 
        /// </summary>
        public void UpOrdersHistoryIndexView()
        {
            // Bounds are not checked here. IsFirstOrdersHistoryView and IsLastOrdersHistoryView
            // report whether a step stays within the pages, and an out-of-range page leaves the
            // previous slice shown.
            OrdersHistoryIndexView += 1;
        }

        /// <summary>
        /// Переход к сладующей вьюшке с историей заказов 
        /// </summary>
        public void DownOrdersHistoryIndexView()
        {
            // Moving below page 0 makes GetRange throw inside the setter, so the index changes but
            // the shown slice does not.
            OrdersHistoryIndexView -= 1;
        }

        /// <summary>
        /// Переход к вьюшке с историей заказов
        /// </summary>
        public void OrdersHistorySelect()
        {
            // Makes the order history tab visible, collapsing the guest-info, points history and
            // privilege tabs.
            OrdersHistoryVisibility = Visibility.Visible;
        }

        /// <summary>
        /// Переход к вьюшке с историей бонусов
        /// </summary>
        public void UpPointsHistoryIndexView()
        {
            // Works like the order history paging; IsLastPointsHistoryView reports whether a next
            // page exists.
            PointsHistoryIndexView += 1;
        }

        /// <summary>
        /// Переход к сладующей вьюшке с историей бонусов
        /// </summary>
        public void DownPointsHistoryIndexView()
        {
            // A step below page 0 leaves the previous points slice shown, as in the order history.
            PointsHistoryIndexView -= 1;
        }

        /// <summary>
        /// Переход к вьюшке с историей бонусов
        /// </summary>
        public void PointsHistorySelect()
        {
            // Makes the points history tab visible, collapsing the other three tabs.
            PointsHistoryVisibility = Visibility.Visible;
        }

        /// <summary>
        /// Переход к окну с историей привилегий
        /// </summary>
        public void PrivilegeSelect()
        {
            // Makes the privilege tab visible, collapsing the other three tabs.
            PrivilegeVisibility = Visibility.Visible;
        }

        #endregion

        #region private methody

        /// <summary>
        /// Загрузка данных по привелегиям
        /// </summary>
        private async Task PrivilegeLoad(Task task)
        {
            await Task.Run(() =>
            {
                try
                {
                    // A single placeholder item with the loading text is shown first. It is
                    // replaced by the real privileges, or stays if loading fails.
                    PrivilegeItemCollection = new ObservableCollection<PrivilegeItem>(new List<PrivilegeItem>()
                    {
                        new PrivilegeItem()
                        {
                            Description = CultureHelper.GetCultureString("string_loading")
                        }
                    });
                    // Privileges come from the CheckinData loaded in the constructor.
                    PrivilegeItemCollection = new ObservableCollection<PrivilegeItem>(CheckinData.GetPrivilege());
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to load privileges: {ErrorMessage}", ex.Message);
                }
            });
        }

        /// <summary>
        /// Загрузка данных по истории баллов
        /// </summary>
        private async Task LoadPointsHistory(Task task)
        {
            await Task.Run(() =>
            {
                try
                {
                    // A one-entry placeholder list is shown through page 0 until the real history
                    // arrives. If loading fails, the placeholder stays.
                    _pointsHistoryList = new List<PointsHistory>()
                    {
                        new PointsHistory()
                        {
                            Description = $"                        {CultureHelper.GetCultureString("string_loading")}"
                        }
                    };
                    // Assigning page 0 re-slices the placeholder list into PointsHistoryView.
                    PointsHistoryIndexView = 0;

                    _pointsHistoryList = CheckinData.GetPointsHistory().ToList();
                    // Page 0 is assigned again so the setter re-slices the new list, even though
                    // the index did not change.
                    PointsHistoryIndexView = 0;
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to load bonus history: {ErrorMessage}", ex.Message);
                }
            });
        }

        /// <summary>
        /// Загрузка данных по истории заказов
        /// </summary>
        private async Task LoadOrderHistory(Task task)
        {
            await Task.Run(() =>
            {
                try
                {
                    // A placeholder entry with the loading text as its order number is shown until
                    // the real history arrives, and it stays if loading fails.
                    _ordersHistoryList = new List<OrderHistory>()
                    {
                        new OrderHistory()
                        {
                            OrderNum = CultureHelper.GetCultureString("string_loading")
                        }
                    };
                    OrdersHistoryIndexView = 0;

                    // The real history replaces the placeholder, and page 0 is assigned again
                    // below so the setter rebuilds the view from it.
                    _ordersHistoryList = CheckinData.GetOrdersHistory().ToList();
                    OrdersHistoryIndexView = 0;
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to load operation history: {ErrorMessage}", ex.Message);
                }
            });
        }

        /// <summary>
        /// Загрузка тегов для текущего клиента
        /// </summary>
        private async Task LoadUserTags()
        {
            await Task.Run(() =>
            {
                try
                {
                    // Placeholder text is shown until the tags arrive. The tags are then joined
                    // one per line, and on failure the no-tags text replaces the placeholder.
                    Tags = CultureHelper.GetCultureString("string_loading");
                    Tags = string.Join("\n", CheckinData.GetTags());
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to get user tags: {ErrorMessage}", ex.Message);
                    Tags = CultureHelper.GetCultureString("string_no_tags");
                }
            });
        }

        /// <summary>
        /// Загрузка данных о госте
        /// </summary>
        private void LoadUserInfo()
        {
            try
            {
                // Phone, name and balance all come from the CheckinData loaded in the constructor.
                Phone = CheckinData.UserPhone;
                // Combines the first and middle names with a space between them. A failure leaves
                // the fields assigned so far in place and is only logged.
                Name = $"{CheckinData.FirstName} {CheckinData.MiddleName}";
                Balance = CheckinData.TotalPoints;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to get user information: {ErrorMessage}", ex.Message);
            }
        }

        /// <summary>
        /// Максимальное кол-во бонусов для списания
        /// </summary>
        private void LoadPointsMax()
        {
            // The order's SailPlay marketing calculation supplies the per-user maximum for points
            // write-off.
            var calc = OperationService
                .GetOrderById(OrderId)
                .MarketingActionCalc(OperationService)
                .GetMarketingActionCalcData();

            // A null calculation or cart gives a limit of 0.
            _pointsMax = calc?.Cart?.TotalDiscountPointsMaxForUser ?? 0;

            // Points is replaced when it exceeds the limit or is not positive. For example, with a
            // limit of 150: 200 becomes 150, 0 becomes 150, and 100 stays 100.
            if (Points > _pointsMax || Points <= 0)
            {
                Points = _pointsMax;
            }
        }

        /// <summary>
        /// Загрузка данных по избранным блюдам текущего гостя
        /// </summary>
        private async Task LoadFavoriteProductCollection(Task task)
        {
            await Task.Run(() =>
            {
                try
                {
                    // Skips silently when CheckinData is null, as after a failed constructor load,
                    // leaving the collection unset. The recommendation, bonus and action loaders
                    // do the same.
                    if (CheckinData == null)
                    {
                        return;
                    }

                    // Assigning through the property pads or cuts the result to three entries.
                    FavoriteProductCollection = new ObservableCollection<Product>(CheckinData.GetFavoriteProducts());
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to get dish collection: {ErrorMessage}", ex.Message);
                }
            });
        }

        /// <summary>
        /// Загрузка данных по рекомендациям для текущего гостя
        /// </summary>
        private async Task LoadRecommendationProductCollection(Task task)
        {
            await Task.Run(() =>
            {
                try
                {
                    if (CheckinData == null)
                    {
                        return;
                    }

                    // The property setter normalises the recommendations to three entries.
                    RecommendationProductCollection = new ObservableCollection<Product>(CheckinData.GetRecommendationProducts());
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to get dish collection: {ErrorMessage}", ex.Message);
                }
            });
        }

        /// <summary>
        /// Загрузка данных по бонусным блюдам для текущего гостя
        /// </summary>
        private async Task LoadBonusProductCollection(Task task)
        {
            await Task.Run(() =>
            {
                try
                {
                    if (CheckinData == null)
                    {
                        return;
                    }

                    // The property setter normalises the bonus products to three entries.
                    BonusProductCollection = new ObservableCollection<Product>(CheckinData.GetBonusProducts());
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to get dish collection: {ErrorMessage}", ex.Message);
                }
            });
        }

        /// <summary>
        /// Загрузка данных по акциям текущего гостя
        /// </summary>
        private async Task LoadPersonalActionCollection(Task task)
        {
            await Task.Run(() =>
            {
                try
                {
                    if (CheckinData == null)
                    {
                        return;
                    }

                    // The property setter normalises the actions to three entries.
                    PersonalActionCollection = new ObservableCollection<MarketingAction>(CheckinData.GetPersonalActions());
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to get dish collection: {ErrorMessage}", ex.Message);
                }
            });
        }

        /// <summary>
        /// Приведение коллекции избранных блюд к формату с ровно 3 записями
        /// </summary>
        private ObservableCollection<Product> GetValideFavoriteProductCollection(ObservableCollection<Product> collection)
        {
            // Fixes the favourites list at three slots; missing slots are filled with products
            // whose Name is null.
            return GetValideCollection(collection, 3, () => new Product { Name = null });
        }

        /// <summary>
        /// Приведение коллекции рекомендованных блюд к формату с ровно 3 записями
        /// </summary>
        private ObservableCollection<Product> GetValideRecommendationProductCollection(ObservableCollection<Product> collection)
        {
            // Recommendations also get three slots with null-named placeholder products.
            return GetValideCollection(collection, 3, () => new Product { Name = null });
        }

        /// <summary>
        /// Приведение коллекции акций к формату с ровно 3 записями
        /// </summary>
        private ObservableCollection<MarketingAction> GetValidePersonalActionCollection(ObservableCollection<MarketingAction> collection)
        {
            // Actions get three slots; missing ones are MarketingAction items with a null
            // Description.
            return GetValideCollection(collection, 3, () => new MarketingAction { Description = null });
        }

        /// <summary>
        /// Приведение произвольной коллекции к формату с заполнением empty элементами до нужного количества шт
        /// </summary>
        private ObservableCollection<T> GetValideCollection<T>(ObservableCollection<T> collection, int maxCount, Func<T> emptyItemGenerator)
        {
            try
            {
                // Null is treated as empty, so a null source becomes maxCount placeholders.
                collection = collection ?? new ObservableCollection<T>();

                if (collection.Count < maxCount)
                {
                    var list = new ObservableCollection<T>(collection);
                    // The loop bound uses the source count, which does not grow as placeholders
                    // are added to the copy. For example, maxCount 3 and 1 source item add exactly
                    // 2 placeholders.
                    for (int i = 0; i < maxCount - collection.Count; i++)
                    {
                        list.Add(emptyItemGenerator());
                    }

                    return list;
                }

                // Larger collections keep only their first maxCount items; a collection of exactly
                // maxCount items is copied unchanged.
                return new ObservableCollection<T>(collection.Take(maxCount));
            }
            catch (Exception ex)
            {
                Log.Error(ex, "An error occurred while generating the correct collection for preferences: {Error Message}", ex.Message);
                // On any error an empty collection is returned, and the calling setter stores it
                // in place of the previous one.
                return new ObservableCollection<T>();
            }
        }

        #endregion
    }
}
