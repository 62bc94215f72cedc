namespace Runner.Core.Contacts.Impacts
{
    /// <summary>
    /// A contact that stands for something on a Master server.
    /// </summary>
    public interface IImpactContact : IContact
    {
        string MasterLicense { get; set; }
    }
}
