// EditMasterTaskImpactContactViewModel imports this namespace and uses nothing from it. A namespace without
// types exists only inside its own compilation, so it is declared here rather than in Runner.Core.Contacts.
namespace Runner.Core.Contacts.Validation
{
}
