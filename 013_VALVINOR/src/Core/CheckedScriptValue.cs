using System.Runtime.Serialization;

namespace VALVINOR.Core
{
    /// <summary>
    /// A script variable or parameter with what the Studio's checks found wrong with its name and
    /// default value (none of it is saved).
    /// </summary>
    [DataContract(IsReference = true)]
    public abstract class CheckedScriptValue : PropertyChangedCatcher
    {
        private IReadOnlyList<string>? _nameErrors;
        private IReadOnlyList<string>? _defaultValueErrors;

        public IReadOnlyList<string> NameErrors
        {
            get => _nameErrors ?? [];
            set
            {
                _nameErrors = value;
                RaisePropertyChanged(nameof(HaveNameErrors));
                RaisePropertyChanged(nameof(NameErrorString));
            }
        }

        public bool HaveNameErrors => NameErrors.Count > 0;

        public string NameErrorString => string.Join(Environment.NewLine, NameErrors);

        public IReadOnlyList<string> DefaultValueErrors
        {
            get => _defaultValueErrors ?? [];
            set
            {
                _defaultValueErrors = value;
                RaisePropertyChanged(nameof(HaveDefaultValueErrors));
                RaisePropertyChanged(nameof(DefaultValueErrorString));
            }
        }

        public bool HaveDefaultValueErrors => DefaultValueErrors.Count > 0;

        public string DefaultValueErrorString => string.Join(Environment.NewLine, DefaultValueErrors);
    }
}
