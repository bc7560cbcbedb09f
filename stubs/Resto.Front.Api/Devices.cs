// Stand-in for the iikoFront host's plug-in API (Resto.Front.Api): fiscal registers and the cheque processors the host calls.
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.Data.Device
{
    public interface ICashRegisterInfo
    {
    }

    /// <summary> What a processor adds to a cheque. </summary>
    public class BeforeDoCheckActionResult
    {
        public List<Print.Document> AfterCheque { get; set; }
    }
}

namespace Resto.Front.Api.Data.Device.Tasks
{
    public class ChequeTask
    {
        public Guid OrderId { get; set; }
    }

    public class CashRegisterChequeExtensions
    {
    }
}

namespace Resto.Front.Api.Data.Device.Results
{
    public class PostResult
    {
    }
}

namespace Resto.Front.Api.Data.Print
{
    /// <summary> A printed document in the host's markup (left, pair, line, np elements). </summary>
    public class Document
    {
        public XElement Markup { get; set; }
    }
}

namespace Resto.Front.Api.Devices
{
    /// <summary> Called by the host around the fiscal register's cheques. </summary>
    public interface IChequeTaskProcessor
    {
        BeforeDoCheckActionResult BeforeDoCheckAction(ChequeTask chequeTask, ICashRegisterInfo device, CashRegisterChequeExtensions chequeExtensions, IViewManager viewManager);
    }
}
