namespace K8S.Controls
{
  using System.Windows.Controls;

  /// <summary>
  /// Logique d'interaction pour Pager.xaml
  /// </summary>
  public partial class Pager : UserControl
  {
    public Pager()
    {
      // Loads Pager.xaml; the runCurrent and runTotal fields stay null until this runs.
      this.InitializeComponent();
    }
  }
}
