/*
 * Document page listing ProductInfoProvider.ProductList, kept as one instance by GetSingle.
 * Opening it checks the product-list menu item, and closing unchecks it without clearing the
 * instance.
 */
using System.ComponentModel;
using AvalonDock.Layout;
using K8S.Model;

namespace K8S.Products
{
    /// <summary>
    /// 产品列表: one SelectedProductTemplate per product of ProductInfoProvider.ProductList.
    /// </summary>
    public partial class Products : LayoutDocument
    {
        private static Products page = null;

        /// <summary>
        /// 获取窗体全局对象
        /// </summary>
        public static Products GetSingle()
        {
            if (page == null)
            {
                page = new Products();
            }
            return page;
        }

        private Products()
        {
            InitializeComponent();
            UIElements.ItemProductList.IsChecked = true;
            Title = "产品列表";
            // Binds the shared list itself, so rows follow the ProductInfo objects, whose
            // properties raise PropertyChanged.
            list.ItemsSource = ProductInfoProvider.ProductList;
        }

        private void LayoutDocument_Closing(object sender, CancelEventArgs e)
        {
            UIElements.ItemProductList.IsChecked = false;
        }
    }
}
