namespace K8S.Controls
{
  using System.Windows.Controls;

  public delegate void PageIndexChangedHandler(PageParameters pageParameters);

  public class PageParameters
  {
    public int PageIndex { get; set; }
    public int PageSize { get; set; }
  }

  /// <summary>
  /// Logique d'interaction pour Pager.xaml
  /// </summary>
  public partial class Pager : UserControl
  {
    private int pageIndex = 1;
    private int pageCount;
    // True while the ComboBoxes are filled from code, so their SelectionChanged does not page.
    private bool filling;

    public event PageIndexChangedHandler PageIndexChanged;

    public int PageSize { get; } = 20;

    /// <summary>
    /// 1-based; setting it shows the page in cbPageIndex and raises PageIndexChanged.
    /// </summary>
    public int PageIndex
    {
      get { return pageIndex; }
      set
      {
        pageIndex = value;
        Fill();
        if (PageIndexChanged != null)
        {
          PageIndexChanged(new PageParameters { PageIndex = pageIndex, PageSize = PageSize });
        }
      }
    }

    public int PageCount
    {
      get { return pageCount; }
      set
      {
        pageCount = value;
        Fill();
      }
    }

    public Pager()
    {
      // Loads Pager.xaml; the cbPageIndex and cbPageCount fields stay null until this runs.
      this.InitializeComponent();
    }

    // cbPageIndex lists every page and selects the current one; cbPageCount only shows the count.
    private void Fill()
    {
      filling = true;
      cbPageIndex.Items.Clear();
      for (int i = 1; i <= pageCount; i++)
      {
        cbPageIndex.Items.Add(i);
      }
      cbPageIndex.SelectedItem = pageIndex;
      cbPageCount.Items.Clear();
      cbPageCount.Items.Add(pageCount);
      cbPageCount.SelectedIndex = 0;
      filling = false;
    }

    private void cbPageIndex_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (filling || cbPageIndex.SelectedItem == null || (int)cbPageIndex.SelectedItem == pageIndex)
      {
        return;
      }
      PageIndex = (int)cbPageIndex.SelectedItem;
    }
  }
}
