// Namespaces that files of the engine import but that hold no types of their own yet.

namespace VALVINOR.Validation { }
namespace VALVINOR.Target { }
namespace VALVINOR.Types { }
namespace VALVINOR.Engine.Abstractions { }
namespace VALVINOR.Logic.Validators { }
namespace VALVINOR.Logic.StepPropertyValues { }
namespace CodeContract.Abstractions { }
