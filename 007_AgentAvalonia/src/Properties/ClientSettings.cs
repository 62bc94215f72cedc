using System;
using System.IO;
using System.Text.Json;
using Agent.Core;

namespace Agent.Properties
{
    /// <summary>
    /// The Agent's saved settings, a JSON file in the user's config folder
    /// (&lt;config&gt;/EVVIVIO Agent/ClientSettings.json); defaults when there is none.
    /// </summary>
    public sealed class ClientSettings : IConnectionSettings
    {
        private static readonly string FilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), "EVVIVIO Agent", "ClientSettings.json");

        public static ClientSettings Default { get; } = Load();

        public string ConnectionUrl { get; set; } = "";
        public string AgentUid { get; set; } = "";
        public bool AutoConnectOnStartup { get; set; }
        public bool StopRobotOnRDPException { get; set; }
        public bool LegacySessionAuth { get; set; }

        internal static ClientSettings Load() => File.Exists(FilePath)
            ? JsonSerializer.Deserialize<ClientSettings>(File.ReadAllText(FilePath))!
            : new ClientSettings();

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true }));
        }
    }
}
