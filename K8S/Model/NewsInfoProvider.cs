using System.Collections.Generic;
using K8S.Model.DataModel;

namespace K8S.Model
{
    /// <summary>
    /// The news lists already loaded, keyed by NewsType name, so a reopened pane shows them at once.
    /// </summary>
    public static class NewsInfoProvider
    {
        public static Dictionary<string, List<DataItem>> NewsList = new Dictionary<string, List<DataItem>>();
    }
}
