// Namespaces that App imports and nothing here fills.
namespace Agent.Exceptions { }
namespace Agent.Helpers { }
namespace Agent.Rdp.Support.Extensions { }
