using Microsoft.Practices.SmartClient.Library;

namespace FTM.Research
{
    public partial class ModuleController : WorkItemController
    {
    }
}
