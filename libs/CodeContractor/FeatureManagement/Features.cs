namespace CodeContractor.FeatureManagement;

/// <summary>
/// The product's feature flags. Every flag is off unless it is set (see RpaFeatureManager).
/// </summary>
public enum Features
{
    use_vnc,
    CompressTool_Offline1031,
    AWS20287_0_WEBCLIENT_AUTO_RECONNECT_DEFAULT,
    Auth10WithIdentityServer,
    WebHostConnection,
    DevDevelopmentModeFlag,
    EnableTransparentWindow,
    EnableVirtualScreen,
    HideWindowOnXPathCheck,
    OperatorRecovery,
    UserTemplateFix
}
