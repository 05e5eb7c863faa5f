using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using AvalonDock;
using AvalonDock.Layout;
using System.Windows.Forms;
using K8S.Base;
using TAlex.WPF.Charts;
using K8S.Model.DataModel;
using K8S.BLL.Common;
using K8S.Orders.WayBill;
using K8S.Orders.Truck;
using K8S.Orders.Warehouse;
using K8S.Model.SystemModel;
using K8S.Model.EnumType;
using K8S.BLL.Products;
using K8S.Modulars.ModelLib;
using K8S.ViewModel.ModelInfo;
using K8S.Model.BaseModel;
using K8S.Models;
using K8S.Security;
using K8S.ViewModel.Data.Stock.Generic;
using K8S.ViewModel.Data.Orders.Business;
using K8S.Orders.Business;
using K8S.Model.DataModel.Generic;
using K8S.Orders;
using K8S.Common.Core;

namespace K8S.Products
{
    /// <summary>
    /// Callback for drawing a chart line from a list of stock records. A caller may receive null or
    /// an empty list, so a handler should check before reading any elements.
    /// </summary>
    public delegate void DrawLineHandler(List<StockModel> stockList);
}
