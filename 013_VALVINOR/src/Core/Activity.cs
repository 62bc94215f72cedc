using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using VALVINOR.Core.Attributes;
using VALVINOR.Engine;
using VALVINOR.Engine.ControlActions;
using VALVINOR.Engine.Helper;
using VALVINOR.Enums;

namespace VALVINOR.Core;

/// <summary>
/// Base of every activity. What the catalogue and the steps show (names, path, options, icon,
/// properties, child rules) is read once per type from the class and property attributes; the
/// runtimer hands the run state (Context, CancellationToken, PauseToken, BranchData) to the clone
/// a step owns before calling Execute and then Next.
/// </summary>
public abstract class Activity : ICloneable
{
    private static readonly ConcurrentDictionary<Type, ActivityDescriptor> s_descriptors = new();

    private ActivityDescriptor Descriptor => s_descriptors.GetOrAdd(GetType(), type => new ActivityDescriptor(type));

    #region Description

    public string Name => GetType().Name;

    public string FullName => GetType().FullName;

    public string ScreenName => Descriptor.ScreenName;

    public string Description => Descriptor.Description;

    /// <summary>
    /// Folder of the activity in the activity panel ([LocalizablePath]), levels separated by '/';
    /// empty when the class names none. Not called Path, which would hide System.IO.Path inside
    /// every activity.
    /// </summary>
    public string ActivityPath => Descriptor.Path;

    /// <summary>
    /// Sort position at each level of ActivityPath, the last one being the place inside the folder.
    /// </summary>
    public IReadOnlyList<int> PathIndex => Descriptor.PathIndex;

    public IReadOnlyList<PlatformCompatibilityTypes> PlatformCompatibility => Descriptor.PlatformCompatibility;

    /// <summary>
    /// An activity class marked [Obsolete].
    /// </summary>
    public bool Deprecated => Descriptor.Deprecated;

    /// <summary>
    /// Address of the activity's page in the knowledge base; activities name none.
    /// </summary>
    public virtual string PageAdress => string.Empty;

    /// <summary>
    /// URI of the embedded icon resource (resm:name?assembly=...), or null without an [Image].
    /// </summary>
    public Uri Icon => Descriptor.Icon;

    /// <summary>
    /// Bytes of the icon embedded under the [Image] name, or null.
    /// </summary>
    public byte[] ImageData => Descriptor.ImageData;

    public ImageKind ImageKind => Descriptor.ImageKind;

    /// <summary>
    /// Names of the options; empty for an activity without options.
    /// </summary>
    public IReadOnlyList<string> OptionList => Descriptor.OptionList;

    public IReadOnlyList<string> OptionsDescriptions => Descriptor.OptionsDescriptions;

    /// <summary>
    /// Option selected in a new step.
    /// </summary>
    public virtual int DefaultOptionIndex => 0;

    /// <summary>
    /// The activity's properties, from its public instance properties (those of Activity itself
    /// left out), base class ones first. Internal, so that the attribute arguments of activity
    /// classes still find the Properties namespaces of their assemblies.
    /// </summary>
    internal IReadOnlyList<Property> Properties => Descriptor.Properties;

    #endregion

    #region Step rules

    public bool IsLoop => Descriptor.IsLoop;

    /// <summary>
    /// A step that builds its own child steps (If, Switch, TryCatch, ...).
    /// </summary>
    public bool IsManager => Childs.Any();

    public bool IsDisplayedAsTree => Descriptor.IsDisplayedAsTree;

    public bool CanHasChilds => Descriptor.CanHasChilds;

    public virtual bool IsGptAssisted => false;

    /// <summary>
    /// Some out-value of the activity can be closed after work ([IsClosableAfterWork]).
    /// </summary>
    public bool HaveObjectsToClose => Properties.Any(property => property.IsCanBeClosedAfterWork);

    /// <summary>
    /// The activities whose steps may be children of this one's; null allows any.
    /// </summary>
    public ReadOnlyCollection<Type> AllowedChildren => Descriptor.AllowedChildren;

    /// <summary>
    /// The activities whose steps may hold this one's; null allows any.
    /// </summary>
    public ReadOnlyCollection<Type> AllowedParents => Descriptor.AllowedParents;

    public ReadOnlyCollection<Type> AllowedPrecedingSiblings => Descriptor.AllowedPrecedingSiblings;

    public ReadOnlyCollection<Type> AllowedSubsequentSiblings => Descriptor.AllowedSubsequentSiblings;

    public bool NotForUser => Descriptor.NotForUser;

    public bool AllowsExceptionHandling => Descriptor.AllowsExceptionHandling;

    /// <summary>
    /// The activities of the child steps every new step gets.
    /// </summary>
    public IEnumerable<Type> Childs => Descriptor.Childs;

    #endregion

    #region Run state

    public Context Context { get; internal set; }

    public CancellationToken CancellationToken { get; internal set; }

    public PauseToken PauseToken { get; internal set; }

    /// <summary>
    /// Data the parent step handed to this branch (the Switch value, the caught exception).
    /// </summary>
    public object BranchData { get; internal set; }

    #endregion

    #region Methods

    /// <summary>
    /// A shallow copy: each step runs its own instance of the catalogue prototype.
    /// </summary>
    public object Clone()
    {
        return MemberwiseClone();
    }

    /// <summary>
    /// Text that shows what a step of the activity does; by default the [LocalizableRepresentation]
    /// text, or empty.
    /// </summary>
    public virtual string GetRepresentation(int? optionID)
    {
        return Descriptor.Representation;
    }

    public abstract void Execute(int? optionID);

    /// <summary>
    /// What the runtimer does after Execute; by default it goes on with the children, then the
    /// next step.
    /// </summary>
    public virtual ControlAction Next()
    {
        return ControlAction.Default;
    }

    /// <summary>
    /// Waits while the run is paused and throws when it was stopped.
    /// </summary>
    protected void CheckPauseOrCancel()
    {
        CancellationToken.ThrowIfCancellationRequested();
        PauseToken.WaitWhilePausedAsync().Wait(CancellationToken);
        CancellationToken.ThrowIfCancellationRequested();
    }

    protected string SecureStringToString(SecureString value)
    {
        if (value is null)
            return string.Empty;

        var pointer = IntPtr.Zero;
        try
        {
            pointer = Marshal.SecureStringToGlobalAllocUnicode(value);
            return Marshal.PtrToStringUni(pointer) ?? string.Empty;
        }
        finally
        {
            Marshal.ZeroFreeGlobalAllocUnicode(pointer);
        }
    }

    #endregion

    /// <summary>
    /// What the attributes of one activity type say.
    /// </summary>
    private sealed class ActivityDescriptor
    {
        private readonly Lazy<IReadOnlyList<Property>> _properties;
        private readonly Lazy<byte[]> _imageData;

        public ActivityDescriptor(Type type)
        {
            ScreenName = Attr<ScreenName>(type)?.Value ?? type.Name;
            Description = Attr<Description>(type)?.Value ?? string.Empty;
            Representation = Attr<LocalizableRepresentationAttribute>(type)?.Value ?? string.Empty;
            Path = Attr<LocalizablePathAttribute>(type)?.Value ?? string.Empty;
            PathIndex = Attr<PathIndexAttribute>(type)?.Value ?? Array.Empty<int>();
            PlatformCompatibility = Attr<PlatformCompatibilityAttribute>(type)?.Value ?? Array.Empty<PlatformCompatibilityTypes>();
            Deprecated = Attr<ObsoleteAttribute>(type) is not null;
            OptionList = Attr<LocalizableOptionListAttribute>(type)?.Value ?? Array.Empty<string>();
            OptionsDescriptions = Attr<LocalizableOptionsDescriptionsAttribute>(type)?.Value ?? Array.Empty<string>();

            var image = Attr<ImageAttribute>(type);
            ImageKind = image?.Kind ?? ImageKind.Bitmap;
            Icon = image is null
                ? null
                : new Uri($"resm:{image.ResourceName}?assembly={image.Type.Assembly.GetName().Name}");
            _imageData = new Lazy<byte[]>(() => image?.GetData());

            IsLoop = Attr<IsLoopAttribute>(type)?.Value ?? false;
            IsDisplayedAsTree = Attr<DisplayAsTreeAttribute>(type)?.Value ?? false;
            NotForUser = Attr<NotForUserAttribute>(type)?.Value ?? false;
            AllowsExceptionHandling = !(Attr<DisallowExceptionHandlingAttribute>(type)?.Value ?? false);

            var canHasChilds = Attr<CanHasChildsAttribute>(type);
            CanHasChilds = canHasChilds?.Value ?? false;
            AllowedChildren = TypesOrNull(canHasChilds?.Types);
            AllowedParents = TypesOrNull(Attr<OnlyForParentsAttribute>(type)?.Value);
            AllowedPrecedingSiblings = TypesOrNull(Attr<AllowedPrecedingSiblingsAttribute>(type)?.Value);
            AllowedSubsequentSiblings = TypesOrNull(Attr<AllowedSubsequentSiblingsAttribute>(type)?.Value);
            Childs = Attr<ChildsAttribute>(type)?.Value ?? Array.Empty<Type>();

            _properties = new Lazy<IReadOnlyList<Property>>(() => ReadProperties(type));
        }

        public string ScreenName { get; }
        public string Description { get; }
        public string Representation { get; }
        public string Path { get; }
        public int[] PathIndex { get; }
        public PlatformCompatibilityTypes[] PlatformCompatibility { get; }
        public bool Deprecated { get; }
        public string[] OptionList { get; }
        public string[] OptionsDescriptions { get; }
        public ImageKind ImageKind { get; }
        public Uri Icon { get; }
        public byte[] ImageData => _imageData.Value;
        public bool IsLoop { get; }
        public bool IsDisplayedAsTree { get; }
        public bool NotForUser { get; }
        public bool AllowsExceptionHandling { get; }
        public bool CanHasChilds { get; }
        public ReadOnlyCollection<Type> AllowedChildren { get; }
        public ReadOnlyCollection<Type> AllowedParents { get; }
        public ReadOnlyCollection<Type> AllowedPrecedingSiblings { get; }
        public ReadOnlyCollection<Type> AllowedSubsequentSiblings { get; }
        public Type[] Childs { get; }
        public IReadOnlyList<Property> Properties => _properties.Value;

        private static T Attr<T>(Type type) where T : Attribute
        {
            return type.GetCustomAttribute<T>(inherit: true);
        }

        private static ReadOnlyCollection<Type> TypesOrNull(Type[] types)
        {
            return types is { Length: > 0 } ? Array.AsReadOnly(types) : null;
        }

        private static IReadOnlyList<Property> ReadProperties(Type type)
        {
            // Base classes first, then each class's properties in declaration order. An override
            // or a hiding property counts once, under its most derived declaration.
            static int Depth(Type declaring)
            {
                var depth = 0;
                for (var current = declaring; current != null && current != typeof(Activity); current = current.BaseType)
                    depth++;
                return depth;
            }

            return type
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(info => info.DeclaringType != typeof(Activity)
                               && typeof(Activity).IsAssignableFrom(info.DeclaringType)
                               && info.GetIndexParameters().Length == 0
                               && info.GetMethod?.IsPublic == true)
                .GroupBy(info => info.Name)
                .Select(group => group.OrderByDescending(info => Depth(info.DeclaringType)).First())
                .OrderBy(info => Depth(info.DeclaringType))
                .ThenBy(info => info.MetadataToken)
                .Select(info => new Property(info, default))
                .ToList()
                .AsReadOnly();
        }
    }
}
