using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using VALVINOR.Core.Base;
using VALVINOR.Logic.Params;

namespace VALVINOR.Logic
{
    /// <summary>
    /// A script: a Container step whose children are the steps, plus the parameters, variables and
    /// extra namespaces the expressions use. FileSaver reads and writes it; Path is where it was
    /// read from or saved to.
    /// </summary>
    [DataContract]
    public class Script
    {
        /// <summary>
        /// Needs the activity catalogue (ActivityManager.Reload) for the root Container.
        /// </summary>
        public Script()
        {
            RootStep = StepFactory.Create(typeof(Container));
        }

        [DataMember(Order = 0)]
        public AbstractStep RootStep { get; private set; }

        [DataMember(Order = 1)]
        public ObservableCollection<Parameter> Params { get; private set; } = new();

        [DataMember(Order = 2)]
        public ObservableCollection<Variable> Variables { get; private set; } = new();

        /// <summary>
        /// Namespaces imported on top of Coder.DefaultNamespaces.
        /// </summary>
        [DataMember(Order = 3)]
        public List<string> Namespaces { get; private set; } = new();

        [IgnoreDataMember]
        public string? Path { get; set; }

        public string? Name => Path is null ? null : System.IO.Path.GetFileNameWithoutExtension(Path);

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            Params ??= new();
            Variables ??= new();
            Namespaces ??= new();
        }
    }
}
