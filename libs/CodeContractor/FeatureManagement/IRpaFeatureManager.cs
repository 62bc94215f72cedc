using EVVIVIO.FeatureFlags;

namespace CodeContractor.FeatureManagement;

public interface IRpaFeatureManager : IFeatureManager<Features>
{
}
