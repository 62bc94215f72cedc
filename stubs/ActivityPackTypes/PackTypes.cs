// Stand-in for the property types of three activity packs that are not in this repository. The Studio's property
// view only compares a property's type with them (a button opens the pack's editor); no activity here has them.
namespace Activities.BaseCollections.DataTable.Logic
{
    public class DataTableSettings { }
}

namespace Activities.ML.Models
{
    public class TeachMLInputModel { }
}

namespace Activities.Strings.Classification
{
    public class Classifier { }
}
