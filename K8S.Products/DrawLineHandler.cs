/*
 * Declares a callback type for methods that take a list of stock models and return nothing.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using AvalonDock;
using AvalonDock.Layout;
using System.Windows.Forms;
using K8S.Base;
using K8S.Model.DataModel;
using K8S.Orders;

namespace K8S.Products
{
    /// <summary>
    /// The list is a reference type, so handlers receive the caller's list and not a copy.
    /// </summary>
    public delegate void DrawLineHandler(List<StockModel> stockList);
}
