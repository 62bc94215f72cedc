using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Linq;
using VALVINOR.Core;

namespace VALVINOR.Logic.Savers
{
    /// <summary>
    /// Reads and writes a script file in the DataContract format of the step classes. The known
    /// types are the catalogue's serializable types, so the catalogue must be loaded first. A step
    /// whose activity the catalogue lacks is read as an UnresolvedStep, keeping its children.
    /// </summary>
    public class FileSaver
    {
        private const string InstanceNamespace = "http://www.w3.org/2001/XMLSchema-instance";

        public FileSaver(string path)
        {
            Path = path;
        }

        public string Path { get; }

        /// <summary>
        /// Null with the exception out when the file cannot be read or parsed.
        /// </summary>
        public Script? ReadScript(out Exception? exception)
        {
            exception = null;
            try
            {
                var document = XDocument.Load(Path);
                ReplaceUnresolvedSteps(document);

                using var reader = document.CreateReader();
                var script = (Script)CreateSerializer().ReadObject(reader)!;
                script.Path = Path;
                return script;
            }
            catch (Exception ex)
            {
                exception = ex;
                return null;
            }
        }

        public void SaveScript(Script script)
        {
            ArgumentNullException.ThrowIfNull(script);

            var directory = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(Path));
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);

            using (var writer = XmlWriter.Create(Path, new XmlWriterSettings { Indent = true }))
            {
                CreateSerializer().WriteObject(writer, script);
            }

            script.Path = Path;
        }

        private static DataContractSerializer CreateSerializer() =>
            new DataContractSerializer(typeof(Script), ActivityManager.SerializableTypes);

        /// <summary>
        /// Turns each ExecutedStep element whose activity is not in the catalogue into an
        /// UnresolvedStep: its own settings and property values go, its children and position stay.
        /// </summary>
        private static void ReplaceUnresolvedSteps(XDocument document)
        {
            var known = new HashSet<string>(ActivityManager.List.Select(activity => activity.FullName));
            XName typeName = XName.Get("type", InstanceNamespace);

            foreach (var element in document.Descendants().ToList())
            {
                var type = element.Attribute(typeName);
                if (type is null)
                    continue;

                var separator = type.Value.IndexOf(':');
                var prefix = separator < 0 ? "" : type.Value[..(separator + 1)];
                if (type.Value[(separator + 1)..] != "ExecutedStep")
                    continue;

                var activityName = element.Elements().FirstOrDefault(child => child.Name.LocalName == "_activityFullName")?.Value;
                if (activityName != null && known.Contains(activityName))
                    continue;

                type.Value = prefix + "UnresolvedStep";
                element.Elements()
                    .Where(child => child.Name.LocalName is "_activityFullName" or "AutoCloseMode" or "EnableStatus"
                        or "ExceptionHandlingMode" or "RetryCount" or "Text")
                    .Remove();
                // The values may be of types that left with the activity.
                foreach (var values in element.Elements().Where(child => child.Name.LocalName == "PropertyValues"))
                    values.RemoveNodes();
            }
        }
    }
}
