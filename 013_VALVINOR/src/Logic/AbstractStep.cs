/*
 * Models one step of an algorithm as a node in a tree. Each node holds child steps, a parent link,
 * property values paired with the descriptors returned by Properties, a selected display option,
 * flowchart geometry and editor state such as breakpoints. Changes to structure, options, values
 * and flowchart layout build event-argument objects and raise them through the OnStepManipulation
 * event of the step that is currently the root, so a handler attached there sees edits anywhere
 * below it. Indexes, nesting level, scope name and error or breakpoint flags are computed on
 * demand by walking the tree, and the class raises PropertyChanged for them when the structure
 * changes. When serialized, only non-default property values are written, through
 * SerializingValues. DataContractSerializer does not run constructors, so OnDeserialized rebuilds
 * the lookup table, reconciles the stored values with the current descriptors and repeats the
 * constructor's event subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Numerics;
using System.Runtime.Serialization;
using System.Text;
using CodeContract.Abstractions;
using VALVINOR.Core;
using VALVINOR.Logic.StepPropertyValues;
using VALVINOR.Logic.Steps;
using VALVINOR.Logic.Steps.Events;
using VALVINOR.Logic.Validators;
using VALVINOR.Properties;
using VALVINOR.Target;
using VALVINOR.Validation;
using VALVINOR.XPath;

namespace VALVINOR.Logic
{
    /// <summary>
    /// Шаг алгоритма
    /// </summary>
    [DataContract(IsReference = true)]
    public abstract class AbstractStep : PropertyChangedCatcher, IDisposable
    {
        /// <summary>
        /// Maps each property value to the collection its Value held when the handler was attached,
        /// so that exact collection can be unhooked later. It is not serialized, so it is created
        /// in the constructor and again in OnDeserialized.
        /// </summary>
        [IgnoreDataMember] private IDictionary<StepPropertyValue, INotifyCollectionChanged> _collectionEvents;
        /// <summary>
        /// Set by Dispose(bool) so that a second Dispose call does not try to unsubscribe again.
        /// </summary>
        [IgnoreDataMember] private bool _disposed;

        /// <summary>
        /// Описание свойств шага
        /// </summary>
        public abstract IReadOnlyList<Property> Properties { get; }

        /// <summary>
        /// Установить значение настройки шага
        /// </summary>
        /// <param name="settingName">Имя настройки</param>
        /// <param name="value">Значение</param>
        /// <param name="globalEvent">Бросать ли глобальное событие</param>
        public abstract void SetSettingValue(string settingName, object value, bool globalEvent = true);

        /// <summary>
        /// Тег сериализации, через него проходят только свойства шаги, 
        /// которые значения не равны значениям по умолчанию
        /// </summary>
        [DataMember(Name = "PropertyValues")]
        private List<StepPropertyValue> SerializingValues
        {
            get => _serializingValues;
            set
            {
                // List<T> does not override Equals, so this is a reference check: assigning the
                // same list instance raises no notification.
                if (Equals(SerializingValues, value))
                {
                    return;
                }

                // Holds data only between OnSerializing and OnSerialized, or while deserialization
                // fills it; the rest of the time it is an empty list.
                _serializingValues = value;

                RaisePropertyChanged(nameof(SerializingValues));
            }
        }

        private List<StepPropertyValue> _serializingValues = new List<StepPropertyValue>();

        /// <summary>
        /// Дочерние шаги
        /// </summary>
        [DataMember]
        public ObservableCollection<AbstractStep> Childs
        {
            get => _childs;
            private set
            {
                if (Equals(Childs, value))
                {
                    return;
                }

                // Replacing the whole child collection can change every tree-derived value, so
                // each dependent property below is notified, and Childs itself is notified last.
                _childs = value;

                RaisePropertyChanged(nameof(HaveChilds));
                RaisePropertyChanged(nameof(GlobalIndex));
                RaisePropertyChanged(nameof(ScopeName));
                RaisePropertyChanged(nameof(LastNestedChildGlobalIndex));
                RaisePropertyChanged(nameof(Index));
                RaisePropertyChanged(nameof(IsAnyNestedChildHasBreakpoint));
                RaisePropertyChanged(nameof(IsAnyNestedChildHasError));
                RaisePropertyChanged(nameof(PreviousStep));
                RaisePropertyChanged(nameof(NextStep));
                RaisePropertyChanged(nameof(HasAnyEnabledExecutableChildStep));
                RaisePropertyChanged(nameof(Childs));
            }
        }

        /// <summary>
        /// This initializer and the constructor's subscription apply only to steps created with
        /// new; a deserialized step gets its collection from the stream and is subscribed in
        /// OnDeserialized.
        /// </summary>
        private ObservableCollection<AbstractStep> _childs = new ObservableCollection<AbstractStep>();

        /// <summary>
        /// Родительский шаг
        /// </summary>
        /// <remarks>Свойство устанавливается любым шагом из его дочерних шагов для контроля перетаскивания</remarks>
        [DataMember]
        public virtual AbstractStep Parent
        {
            get => _parent;
            // Assigned by UnSafeAdd and Insert when the step gets a new parent, and cleared by
            // Detach.
            protected set
            {
                if (Equals(_parent, value))
                {
                    return;
                }

                // A new parent moves the step within the tree, so the position-derived properties
                // notified below are all refreshed.
                _parent = value;

                RaisePropertyChanged(nameof(RootStep));
                RaisePropertyChanged(nameof(GlobalIndex));
                RaisePropertyChanged(nameof(ScopeName));
                RaisePropertyChanged(nameof(LastNestedChildGlobalIndex));
                RaisePropertyChanged(nameof(IsRoot));
                RaisePropertyChanged(nameof(Index));
                RaisePropertyChanged(nameof(StepLevel));
                RaisePropertyChanged(nameof(PreviousStep));
                RaisePropertyChanged(nameof(NextStep));
                RaisePropertyChanged(nameof(Parent));
            }
        }

        private AbstractStep _parent;

        protected AbstractStep()
        {
            // Subscriptions made here keep visibility, value-level handlers and ancestor flags in
            // step with the two collections; Dispose removes them.
            _collectionEvents = new Dictionary<StepPropertyValue, INotifyCollectionChanged>();
            PropertyValues.CollectionChanged += OnPropertyValues_CollectionChanged;
            Childs.CollectionChanged += HandleChildCollectionChanged;
        }

        /// <summary>
        /// Указывает на корневой шаг
        /// </summary>
        /// <remarks>Корневым считается шаг не имеющий родителя</remarks>
        public AbstractStep RootStep
        {
            get
            {
                // The root is its own RootStep, which also keeps the loop below from starting on a
                // null Parent.
                if (IsRoot) return this;

                var item = Parent;

                // Walks up one parent at a time until it reaches a step without a parent. For
                // example, a step three levels deep reaches the root after three hops, so the cost
                // grows with depth.
                while (!item.IsRoot)
                {
                    item = item.Parent;
                }

                return item;
            }
        }

        /// <summary>
        /// The only test for being the root is a missing parent. A freshly created or detached step
        /// is therefore a root of its own tree until it is added somewhere.
        /// </summary>
        public bool IsRoot => Parent == null;

        /// <summary>
        /// Список возможных шагов, являющихся дочерними для текущего шага
        /// </summary>
        /// <remarks>
        /// Если необходимо разрешить любым шагам являться дочерними для текущего шага.
        /// Необходимо переопределить свойства <see cref="AllowedChildren"/>, <see cref="CanHasChilds"/>.
        /// </remarks>
        public virtual ReadOnlyCollection<Type> AllowedChildren
        {
            get { return null; }
        }

        /// <summary>
        /// Список возможных шагов, являющихся родительскими для текущего шага
        /// </summary>
        /// <remarks>
        /// Если необходимо разрешить любым шагам являться родительскими для текущего шага.
        /// Необходимо переопределить свойство <see cref="AllowedParents"/>.
        /// </remarks>
        public virtual ReadOnlyCollection<Type> AllowedParents
        {
            get { return null; }
        }

        /// <summary>
        /// Список возможных шагов, являющихся предыдущими для текущего шага
        /// </summary>
        public virtual ReadOnlyCollection<Type> AllowedPrecedingSiblings
        {
            get { return null; }
        }

        /// <summary>
        /// Список возможных шагов, являющихся последующими для текущего шага
        /// </summary>
        public virtual ReadOnlyCollection<Type> AllowedSubsequentSiblings
        {
            get { return null; }
        }

        /// <summary>
        /// Определяет возможно ли удаление шага
        /// </summary>
        public virtual bool CanBeDeleted
        {
            get { return true; }
        }

        /// <summary>
        /// Признак что шаг можно перетаскивать на создавать таким образом копию
        /// </summary>
        public virtual bool IsDragable
        {
            get { return true; }
        }

        /// <summary>
        /// Признак что шаг будет выполняться при проигрывании алгоритма
        /// </summary>
        public virtual bool IsExecutable
        {
            get { return true; }
        }

        /// <summary>
        /// Отображается ли шаг в дереве в виде дочерних
        /// </summary>
        public virtual bool IsDisplayedAsTree
        {
            get { return false; }
        }

        /// <summary>
        /// Определяет возможность установить точку остановки
        /// </summary>
        public virtual bool CanHaveBreakPoint { get; } = true;

        /// <summary>
        /// Уникальный идентификатор шага
        /// </summary>
        /// <remarks>Используется при перетаскивании</remarks>
        [DataMember]
        public string Id
        {
            get => _id;
            private set
            {
                // Uses an ordinal comparison, so ids that differ only in letter case count as
                // different and raise a notification.
                if (string.Equals(_id, value, StringComparison.Ordinal))
                {
                    return;
                }

                _id = value;

                RaisePropertyChanged(nameof(Id));
            }
        }

        /// <summary>
        /// Every step built with new starts with a fresh GUID string; a deserialized step keeps the
        /// stored Id, and UpdateId replaces it on demand.
        /// </summary>
        private string _id = Guid.NewGuid().ToString();

        #region Состояния шага в дереве (свернут/развернут, наличие точки остановки)

        /// <summary>
        /// Not a data member, so it is not saved; OnDeserialized sets IsExpanded back to true
        /// explicitly.
        /// </summary>
        private bool _expanded = true;

        /// <summary>
        /// Развернута ли информация о шаге
        /// </summary>
        public bool IsExpanded
        {
            get => _expanded;
            set
            {
                if (_expanded == value) return;
                _expanded = value;
                RaisePropertyChanged(nameof(IsExpanded));
            }
        }

        #endregion

        #region Входящие/исходящие значения

        /// <summary>
        /// Коллекция всех значений
        /// </summary>
        [IgnoreDataMember]
        public ObservableCollection<StepPropertyValue> PropertyValues
        {
            get => _propertyValues;
            private set
            {
                // This setter is only used from OnDeserialized; replacing the collection changes
                // every aggregate derived from the values, so the error, warning and in/out lists
                // are all notified.
                if (Equals(PropertyValues, value))
                {
                    return;
                }

                _propertyValues = value;

                RaisePropertyChanged(nameof(HaveErrors));
                RaisePropertyChanged(nameof(ErrorString));
                RaisePropertyChanged(nameof(HasWarnings));
                RaisePropertyChanged(nameof(WarningString));

                RaisePropertyChanged(nameof(InPropertyValues));
                RaisePropertyChanged(nameof(OutPropertyValues));
                RaisePropertyChanged(nameof(PropertyValues));
            }
        }

        private ObservableCollection<StepPropertyValue> _propertyValues = new ObservableCollection<StepPropertyValue>();

        /// <summary>
        /// Список входящих значений
        /// </summary>
        public IEnumerable<StepPropertyValue> InPropertyValues
        {
            // Both filters are lazy, so each enumeration reads the current collection; every item
            // needs a non-null Property or the lambda throws.
            get { return PropertyValues?.Where(x => x.Property.IsIn); }
        }

        /// <summary>
        /// Список исходящих значений
        /// </summary>
        public IEnumerable<StepPropertyValue> OutPropertyValues
        {
            get { return PropertyValues?.Where(x => x.Property.IsOut); }
        }

        #endregion

        #region Положение и размер шага на флоучарте

        [DataMember]
        public Vector2? PositionOnFlowchart
        {
            get => _positionOnFlowchart;
            private set
            {
                // The lifted == on Vector2? is true when both are null or both hold equal
                // components, so only a real change raises a notification.
                if (_positionOnFlowchart == value) {
                    return;
                }

                _positionOnFlowchart = value;
                RaisePropertyChanged(nameof(PositionOnFlowchart));
            }
        }
        /// <summary>
        /// A null position means the step has not been placed yet; SetFlowchartStepPosition uses an
        /// old null value to skip its event.
        /// </summary>
        private Vector2? _positionOnFlowchart;

        [DataMember]
        public float? WidthOnFlowchart
        {
            get => _widthOnFlowchart;
            private set
            {
                if (_widthOnFlowchart == value) {
                    return;
                }

                _widthOnFlowchart = value;
                RaisePropertyChanged(nameof(WidthOnFlowchart));
            }
        }
        /// <summary>
        /// As with the position, a null width or height marks a step whose size has not been set
        /// yet; SetFlowchartStepSize uses that to skip its event.
        /// </summary>
        private float? _widthOnFlowchart;

        [DataMember]
        public float? HeightOnFlowchart
        {
            get => _heightOnFlowchart;
            private set
            {
                if (_heightOnFlowchart == value) {
                    return;
                }

                _heightOnFlowchart = value;
                RaisePropertyChanged(nameof(HeightOnFlowchart));
            }
        }
        private float? _heightOnFlowchart;

        #endregion

        #region Методы установки значений шага

        /// <summary>
        /// Пересчитать признаки отображения всех значений свойств шага
        /// </summary>
        internal void ResetPropertyValueVisibility()
        {
            // Called after the selected option changes and after deserialization, because every
            // value's visibility depends on SelectedOptionId.
            foreach (var item in PropertyValues)
            {
                SetPropertyValueVisibility(item);
            }
        }

        /// <summary>
        /// Установить признак отображения значения свойства шага
        /// </summary>
        /// <param name="spv"></param>
        internal void SetPropertyValueVisibility(StepPropertyValue spv)
        {
            // A value with no descriptor stays hidden.
            bool isVisible = false;

            if (spv.Property != null)
            {
                // A value is visible when its descriptor lists no options, when no option is
                // selected, or when its options include the selected id. Example: Options {1, 2}
                // is visible with SelectedOptionId null or 2, and hidden with 3.
                if (spv.Property.Options.Length == 0 ||
                    (!SelectedOptionId.HasValue || spv.Property.Options.Contains(SelectedOptionId.Value)))
                {
                    isVisible = true;
                }
            }

            spv.IsVisible = isVisible;
        }

        /// <summary>
        /// Установить значение свойства шага
        /// </summary>
        /// <param name="property">Свойство шага</param>
        /// <param name="value">Значение</param>
        public void SetPropertyValue(Property property, object value)
        {
            // GetPropertyValue throws when this step has no value for the property, so nothing is
            // assigned in that case. Representation is notified because the step summary can
            // depend on values.
            GetPropertyValue(property).Value = value;
            RaisePropertyChanged(nameof(Representation));
        }

        /// <summary>
        /// Установить значение свойства шага
        /// </summary>
        /// <param name="propertyName">Имя свойства шага</param>
        /// <param name="value">Значение</param>
        public void SetPropertyValue(string propertyName, object value)
        {
            // GetProperty throws for a name not found in Properties, before any value is touched.
            var property = GetProperty(propertyName);
            SetPropertyValue(property, value);
        }
        
        /// <summary>
        /// Установить выражение для свойства шага
        /// </summary>
        /// <param name="property">Свойство шага</param>
        /// <param name="expression">Выражение</param>
        public void SetPropertyExpression(Property property, string expression)
        {
            // Same flow as SetPropertyValue, but it assigns the value's Expression instead of its
            // Value.
            GetPropertyValue(property).Expression = expression;
            RaisePropertyChanged(nameof(Representation));
        }

        /// <summary>
        /// Установить выражение для свойства шага
        /// </summary>
        /// <param name="propertyName">Имя свойства шага</param>
        /// <param name="expression">Выражение</param>
        public void SetPropertyExpression(string propertyName, string expression)
        {
            var property = GetProperty(propertyName);
            SetPropertyExpression(property, expression);
        }

        /// <summary>
        /// Установить выражение XPath для свойства шага
        /// </summary>
        /// <param name="property">Свойство шага</param>
        /// <param name="xPathSettings">Выражение XPath</param>
        public void SetPropertyXPathSettings(Property property, XPathSettings xPathSettings)
        {
            // Same flow as SetPropertyValue, but it assigns the value's XPathSettings instead of
            // its Value.
            GetPropertyValue(property).XPathSettings = xPathSettings;
            RaisePropertyChanged(nameof(Representation));
        }

        /// <summary>
        /// Установить выражение XPath для свойства шага
        /// </summary>
        /// <param name="propertyName">Имя свойства шага</param>
        /// <param name="xPathSettings">Выражение XPath</param>
        public void SetPropertyXPathSettings(string propertyName, XPathSettings xPathSettings)
        {
            var property = GetProperty(propertyName);
            SetPropertyXPathSettings(property, xPathSettings);
        }
        #endregion
        
        #region Поиск свойств и значений

        /// <summary>
        /// Получить свойство шага по имени
        /// </summary>
        /// <param name="propertyName">Имя свойства</param>
        internal Property GetProperty(string propertyName)
        {
            // Matches the descriptor by exact, case-sensitive name; if several descriptors share a
            // name, the first one wins.
            var property = Properties.FirstOrDefault(p => p.Name == propertyName);

            if (property == null)
            {
                // Throws a plain Exception whose message includes the step Title, so callers
                // cannot tell this case apart by exception type.
                throw new Exception(string.Format("На найдено свойство '{0}' у шага {1}", propertyName, this.Title));
            }

            return property;
        }

        /// <summary>
        /// Получить значение свойства шага
        /// </summary>
        /// <param name="property">Свойства шага</param>
        internal StepPropertyValue GetPropertyValue(Property property)
        {
            // Looks the value up by PropertyName rather than by descriptor reference, so it still
            // finds a value whose Property was assigned from a different descriptor instance with
            // the same name.
            var item = PropertyValues.FirstOrDefault(item => item.PropertyName == property.Name);

            if (item == null)
            {
                throw new Exception(string.Format("У шага {0} не найдено свойство {1}", this.Title,
                    property.ScreenName));
            }

            return item;
        }

        #endregion

        #region Работа с вариациями отображения

        /// <summary>
        /// Возможные вариации отображения шага
        /// </summary>
        public virtual List<StepOption> StepOptions { get; } = new List<StepOption>();
        
        /// <summary>
        /// Выбранный вариант отображения шага
        /// </summary>
        /// <remarks>Список не предоставляется из-за условия что значение должно быть одно-единственное</remarks>
        [DataMember]
        public int? SelectedOptionId
        {
            get => _selectedOptionId;
            protected set
            {
                // Nullable comparison: null equals null, so repeated clears raise nothing.
                if (_selectedOptionId == value) {
                    return;
                }

                _selectedOptionId = value;

                // SelectedOptionItem is derived from this id, so it is notified together with it.
                RaisePropertyChanged(nameof(SelectedOptionItem));
                RaisePropertyChanged(nameof(SelectedOptionId));
            }
        }

        /// <summary>
        /// Null means no option is selected; SetPropertyValueVisibility then shows every value that
        /// has a descriptor.
        /// </summary>
        private int? _selectedOptionId = null;

        /// <summary>
        /// Вариант отображения шага
        /// </summary>
        public StepOption SelectedOptionItem
        {
            // ReSharper disable once ConditionIsAlwaysTrueOrFalse
            get => SelectedOptionId == null ? null : StepOptions[(int)SelectedOptionId];
            // The item is turned into its position in StepOptions and stored through SetOption, so
            // visibility is refreshed and the option-change event is raised as for a direct
            // SetOption call.
            set
            {
                if (SelectedOptionItem == value) {
                    return;
                }
                SetOption(StepOptions.IndexOf(value));

                RaisePropertyChanged(nameof(SelectedOptionItem));
            }
        }

        /// <summary>
        /// RebuildOptions uses this list to decide whether a deserialized step starts with option 0
        /// or with no option.
        /// </summary>
        public virtual List<string> ParametersOptions { get; } = new List<string>();

        /// <summary>
        /// Установить вариант отображения шага
        /// </summary>
        /// <param name="optionId">Новое значение варианта отображения</param>
        /// <param name="withEvent">Бросать ли глобальное событие</param>
        public void SetOption(int optionId, bool withEvent = true)
        {
            // With no option selected before, the event's old option is null.
            int? oldOptionId = SelectedOptionId;
            // The id must be stored before ResetPropertyValueVisibility, because the visibility
            // rule reads SelectedOptionId.
            SelectedOptionId = optionId;

            RaisePropertyChanged(nameof(Representation));
            RaisePropertyChanged(nameof(PropertyValues));

            // Update propertyValue visibility
            ResetPropertyValueVisibility();
            // Records the old and new ids, for example OldOptionValue null and NewOptionValue 1 on
            // the first selection. IsGlobalEvent only marks the event; it is raised to the root
            // either way.
            var eventArgs = new OptionChangeEventArgs() {
                Step = this,
                OldOptionValue = oldOptionId,
                NewOptionValue = optionId,
                IsGlobalEvent = withEvent
            };
            // Raised through the root, so a handler on the root sees option changes in any nested
            // step.
            RaiseRootStepManipulationEvent(step: this, args: eventArgs);
        }
        
        /// <summary>
        /// Сеттер положения отдельного шага на флоучарте с возможностью уведомления родительских шагов
        /// </summary>
        /// <param name="position">Новое положение</param>
        /// <param name="notifyScript">Уведомлять ли макрос</param>
        public void SetFlowchartStepPosition(Vector2? position, bool notifyScript=true)
        {
            // Вычисляем старую и записываем новую позицию
            var oldPosition = PositionOnFlowchart;
            var newPosition = position;
            // The new value is stored whether or not an event follows, so a move with notifyScript
            // false still takes effect.
            PositionOnFlowchart = newPosition;
            // Если старая позиция None, значит шаг новый и уведомлять родительские шаги не нужно
            if (notifyScript && oldPosition != null && oldPosition != newPosition)
            {
                // Reached only for a real move of an already placed step. Example: (10, 20) to
                // (10, 25) raises the event, while a null old position or an unchanged position
                // does not.
                var eventArgs = new FlowchartStepPositionChangedEventArgs(
                    changedStep: this,
                    oldPosition: oldPosition,
                    newPosition: newPosition
                    ){ IsGlobalEvent = notifyScript };
                RaiseRootStepManipulationEvent(step: this, args: eventArgs);
            }
        }
        
        /// <summary>
        /// Сеттер размера отдельного шага на флоучарте с возможностью уведомления родительских шагов
        /// </summary>
        /// <param name="width">Новая ширина</param>
        /// <param name="height">Новая высота</param>
        /// <param name="notifyScript">Уведомлять ли макрос</param>
        public void SetFlowchartStepSize(float? width, float? height, bool notifyScript=true)
        {
            // Вычисляем старый и новый размер
            var oldWidth = WidthOnFlowchart;
            // Both old dimensions are captured before assignment so the event can report them.
            var oldHeight = HeightOnFlowchart;
            var newWidth = width;
            var newHeight = height;
            // Записываем новый размер
            WidthOnFlowchart = width;
            HeightOnFlowchart = height;
            // Если старая позиция None, значит шаг новый и уведомлять родительские шаги не нужно
            if (notifyScript &&
                oldWidth != null &&
                oldHeight != null &&
                (oldWidth != newWidth ||
                oldHeight != newHeight))
            {
                // Needs both old width and height to be set, and needs at least one of them to
                // change. Example: 100×50 to 100×60 raises the event, and an old width of null
                // raises none.
                var eventArgs = new FlowchartStepSizeChangedEventArgs(
                    changedStep: this,
                    oldWidth: oldWidth,
                    oldHeight: oldHeight,
                    newWidth: newWidth,
                    newHeight: newHeight
                    ){ IsGlobalEvent = notifyScript };
                RaiseRootStepManipulationEvent(step: this, args: eventArgs);
            }
        }

        /// <summary>
        /// A drag batch is always raised as global, with no flag to suppress it, and the data for
        /// all dragged steps goes out in one event.
        /// </summary>
        public void RaiseFlowchartStepsDragged(IEnumerable<FlowchartStepDragData> stepsDragData){
            var eventArgs = new FlowchartStepsDragEventArgs(stepsDragData){
                IsGlobalEvent = true
            };
            RaiseRootStepManipulationEvent(step: this, args: eventArgs);
        }

        public void RaiseComplexStepManipulationEvent(ComplexStepManipulationEventArgs eventArgs)
        {
            // Lets callers send a prepared composite event through this step's root without access
            // to the protected raise method.
            RaiseRootStepManipulationEvent(step: this, args: eventArgs);
        }

        #endregion
        
        /// <summary>
        /// Краткое описание шага
        /// </summary>
        public virtual string Title { get; }

        /// <summary>
        /// Строковое представление действия, совершаемого шагом
        /// </summary>
        public virtual string Representation 
        {
            get
            {
                // The base step has an empty summary; derived steps override it, and the setters
                // here notify it when values change.
                return "";
            }
        }

        /// <summary>
        /// Изображение шаблона
        /// </summary>
        public virtual Uri Icon 
        { 
            get 
            { 
                // A WPF pack URI for an application resource; a new Uri object is created on every
                // read.
                return new Uri("pack://application:,,,/Core;component/BaseActivities/Icons/default.png"); 
            } 
        }

        /// <summary>
        /// Пользовательское изображение шаблона
        /// </summary>
        public virtual byte[] ImageData { get; }

        #region Точка остановки

        /// <summary>
        /// Установлена точка остановки
        /// </summary>
        public bool HaveBreakPoint
        {
            // This setter notifies only the step itself. Ancestor flags are refreshed by
            // NotifyParentsIsAnyNestedChildHasBreakpoint or by a change to a Childs collection.
            get => _haveBreakPoint;
            set
            {
                if (_haveBreakPoint == value) {
                    return;
                }

                _haveBreakPoint = value;

                RaisePropertyChanged(nameof(HaveBreakPoint));
            }
        }

        private bool _haveBreakPoint = false;

        #endregion

        #region Работа с дочерними шагами

        /// <summary>
        /// Имя свойства, отравляемое в шаг GoTo
        /// </summary>
        public virtual string GoToTargetId
        {
            get
            {
                // The base step has no GoTo target; RecalculateGoToTargetId notifies this property
                // when a GoTo-selector value changes.
                return null;
            }
        }

        /// <summary>
        /// Метод определяет является ли шаг предком указанного шага.
        /// </summary>
        /// <param name="step">Шаг с которым осуществляется идентификация</param>
        /// <returns>Истину - если текущий шаг является предком указанного шага, в противном случае Ложь</returns>
        public bool IsAncestorOf(AbstractStep step)
        {
            // A null argument throws ArgumentNullException rather than returning false.
            if (step == null) {
                throw new ArgumentNullException(nameof(step));
            }

            bool isAncestor = false;

            // Starts from the argument's parent, so a step is not its own ancestor. Example: for
            // root → A → A1, A.IsAncestorOf(A1) and root.IsAncestorOf(A1) are true, while
            // A1.IsAncestorOf(A) is false.
            for (AbstractStep parent = step.Parent; parent != null; parent = parent.Parent) {
                if (this == parent) {
                    isAncestor = true;
                    break;
                }
            }

            return isAncestor;
        }
        
        /// <summary>
        /// Обновление Id шага
        /// </summary>
        public void UpdateId(bool withChildren = false)
        {
            // Setting a new GUID raises PropertyChanged for Id. With withChildren the whole
            // subtree gets new ids, depth first in child order.
            Id = Guid.NewGuid().ToString();
            
            if (withChildren)
            {
                foreach(var child in Childs)
                    child.UpdateId(true);
            }
        }

        /// <summary>
        /// Подготовка шага и его дочерних шагов
        /// </summary>
        internal virtual void Prepare()
        {
            // The base only passes the call down, in Childs order, so a derived override that does
            // its own work must still call the base to reach nested steps.
            if (HaveChilds)
            {
                foreach (var child in Childs)
                {
                    child.Prepare();
                }
            }
        }

        /// <summary>
        /// Удаление шага
        /// </summary>
        /// <remarks>Вызывается только родительскими шагами</remarks>
        internal void Detach(bool withEvent = true)
        {
            // Does nothing for a root and for a step missing from its parent's Childs, where Index
            // is -1, so callers may call it on any step.
            if (Parent == null || Index < 0)
            {
                return;
            }
            var oldParent = Parent;

            var eventArgs = new DeleteStepsEventArgs() {
                IsGlobalEvent = withEvent, 
                DeletededSteps = new List<ManipulatedStep>() { new ManipulatedStep( step: this ) }
            };
            // The delete event is raised while the step is still attached, so handlers see its
            // parent and index from before the removal.
            oldParent.RaiseRootStepManipulationEvent(step: this, eventArgs);

            // Removing the child fires the parent's HandleChildCollectionChanged, which refreshes
            // the breakpoint and error flags up the tree.
            Parent.Childs.Remove(this);
            Parent.RecalculateHaveChilds();
            // Propagates upward through every ancestor, because the last nested index of each
            // ancestor can change.
            Parent.RecalculateLastNestedChildGlobalIndex();

            // Parent is cleared last so that the Parent-based calls above still reach the old
            // parent.
            Parent = null;
        }

        /// <summary>
        /// Метод вызывается при завершении жизни шага
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Standard dispose pattern; it has no unmanaged state, but it keeps a finalizer in a
            // derived type from running twice.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                // Unhooks per-value handlers and tracked inner collections first; afterwards the
                // collection-level handlers are removed.
                UnsubscribeToPropertyValues();

                if (PropertyValues != null)
                {
                    PropertyValues.CollectionChanged -= OnPropertyValues_CollectionChanged;
                }

                // Childs is assumed to be non-null here, unlike PropertyValues, which is checked
                // above.
                Childs.CollectionChanged -= HandleChildCollectionChanged;
            }

            _disposed = true;
        }

        /// <summary>
        /// Непроверенная функция добавления шагов
        /// </summary>
        protected void UnSafeAdd(AbstractStep[] steps, bool withEvent = true)
        {
            // Skips the CanHasChilds check. Each step is first detached from its current parent,
            // which raises a delete event there, and then appended. A step that is already a child
            // here is moved to the end: for [A, B], adding A gives [B, A].
            var manipulatedSteps = new List<ManipulatedStep>();
            foreach (var step in steps)
            {
                step.Detach();
                Childs.Add(step);
                // Parent is assigned after Childs.Add, so during the Add's CollectionChanged the
                // child's Parent is still null or its old value.
                step.Parent = this;
                
                manipulatedSteps.Add( new ManipulatedStep( step: step ) );
            }

            // One add event covers the whole batch, after all steps are in place, so handlers see
            // the final order.
            var eventArgs = new AddStepsEventArgs(){ ManipulatedSteps = manipulatedSteps , IsGlobalEvent = withEvent};
            RaiseRootStepManipulationEvent(step: this, args: eventArgs);

            // The notifications come after the event; RecalculateLastNestedChildGlobalIndex also
            // walks up to every ancestor.
            RecalculateHaveChilds();
            RecalculateLastNestedChildGlobalIndex();
        }

        /// <summary>
        /// Добавить дочерний шаг (без проверки foreach)
        /// </summary>
        /// <param name="step">Шаг</param>
        public void Add(AbstractStep step, bool withEvent = true)
        {
            // Проверяем, разрешены ли дочерние шаги
            if (!CanHasChilds)
            {
                // CanHasChilds is false in the base step, so only derived steps that override it
                // accept children; other steps throw a plain Exception.
                throw new Exception("Данный шаг не предполагает использование дочерних шагов.");
            }
            UnSafeAdd(new AbstractStep[] { step }, withEvent);
        }

        /// <summary>
        /// Добавить дочерние шаги
        /// </summary>
        /// <remarks>Добавляет методом <see cref="UnSafeAdd"/>, если шаг может иметь дочерние. В противном случае выбрасывает Exception</remarks>
        public void Add(AbstractStep[] steps, bool withEvent = true)
        {
            // Проверяем, разрешены ли дочерние шаги
            if (!CanHasChilds) {
                throw new Exception("Данный шаг не предполагает использование дочерних шагов.");
            }
            // An empty array adds nothing, but it still raises an add event with an empty list.
            UnSafeAdd(steps, withEvent);
        }

        public string ErrorString
        {
            get
            {
                // Produces one line per message, prefixed with the property's ScreenName, or an
                // empty string when there are none. Unlike HaveErrors, it also includes values
                // that are currently hidden.
                StringBuilder sb = new StringBuilder();
                foreach (StepPropertyValue item in PropertyValues.Where(x => x.HaveErrors))
                {
                    foreach (string error in item.Errors)
                    {
                        sb.AppendLine(item.Property.ScreenName + ": " + error);
                    }
                }
                return sb.ToString();
            }
        }

        public string WarningString
        {
            get
            {
                // Built like ErrorString, but from warnings; hidden values are included as well.
                StringBuilder sb = new StringBuilder();
                foreach (StepPropertyValue item in PropertyValues.Where(x => x.HasWarnings))
                {
                    foreach (string warning in item.Warnings)
                    {
                        sb.AppendLine(item.Property.ScreenName + ": " + warning);
                    }
                }
                return sb.ToString();
            }
        }


        /// <summary>
        /// Вставить шаг(и) в указанную позицию
        /// </summary>
        /// <param name="index">Позиция вставки</param>
        /// <param name="steps">Добавляемые шаги</param>
        public void Insert(int index, AbstractStep[] steps, bool withEvent = true)
        {
            // Проверяем, можно ли добавлять дочерние шаги
            if (!CanHasChilds)
            {
                throw new Exception("Данный шаг не предполагает использование дочерних шагов.");
            }

            // A negative index is clamped to 0. An index larger than Count is not clamped, so
            // Childs.Insert throws ArgumentOutOfRangeException.
            if (index < 0)
            {
                index = 0;
            }

            // Inserting at the end takes the Add path; the CanHasChilds check there repeats the
            // one above.
            if (Childs.Count == index)
            {
                Add(steps, withEvent);
                return;
            }

            var manipulatedSteps = new List<ManipulatedStep>();
            foreach (var step in steps)
            {
                // Шаг уже стоит не ниже позиции вставки: после его извлечения позиция сдвигается
                if (Childs.Contains(step) && step.Index < index)
                {
                    // Example: for [A, B, C, D], inserting [A] at 3 finds A at 0 < 3, so index
                    // becomes 2; after Detach the list is [B, C, D], and the insert gives [B, C,
                    // A, D], with A just before D as requested.
                    index--;
                }

                // Detach raises a delete event at the old parent, even when that parent is this
                // step, before the add event is raised.
                step.Detach();
                Childs.Insert(index, step);
                step.Parent = this;

                manipulatedSteps.Add( new ManipulatedStep( step: step ) );
                // Moving the position forward keeps the inserted steps in the order given in the
                // array.
                index++;
            }

            var eventArgs = new AddStepsEventArgs(){ ManipulatedSteps = manipulatedSteps , IsGlobalEvent = withEvent};
            RaiseRootStepManipulationEvent(step: this, args: eventArgs);

            RecalculateHaveChilds();
            RecalculateLastNestedChildGlobalIndex();
        }
        #endregion

        #region IsExecutableAndNextNotExecutableStep, PreviousExecutableStep

        internal AbstractStep PreviousStep
        {
            get
            {
                // Needs a parent, so a root throws here. startIndex is the position of the first
                // child, 0, so the first child gets null; for [A, B, C], B's previous step is A.
                var childs = Parent.Childs;
                var currentIndex = childs.IndexOf(this);
                var startIndex = childs.IndexOf(childs.First());

                return currentIndex == startIndex ? null : childs[currentIndex - 1];
            }
        }

        #endregion

        #region NextStepIsNotExecutable

        internal AbstractStep NextStep
        {
            get
            {
                var childs = Parent.Childs;
                var currentIndex = childs.IndexOf(this);
                // lastIndex is Count - 1, so the last child gets null; for [A, B, C], B's next
                // step is C. Like PreviousStep, it needs a parent.
                var lastIndex = childs.IndexOf(childs.Last());

                return currentIndex == lastIndex ? null : childs[currentIndex + 1];
            }
        }

        #endregion

        #region NavigationToNextChild

        internal bool HasAnyEnabledExecutableChildStep
        {
            get
            {
                if (Childs != null)
                {
                    // Only children of type ExecutableStep count; other children are ignored even
                    // if they are executable.
                    var executableSteps = Childs.OfType<ExecutableStep>();

                    if (executableSteps.Any())
                    {
                        // True when at least one such child has EnableStatus set. Example: two
                        // executable children, one disabled and one enabled, give true; all
                        // disabled, or none of that type, give false.
                        return executableSteps.Any(step => step.EnableStatus );
                    }
                }

                return false;
            }
        }

        #endregion

        #region HaveErrorInChildOrThis

        public virtual bool HaveErrors
        {
            // Only visible values count, so errors on values hidden by the selected option do not
            // mark the step.
            get => PropertyValues.Any(x => x.IsVisible && x.HaveErrors);
        }

        public virtual bool HasWarnings
        {
            get => PropertyValues.Any(x => x.IsVisible && x.HasWarnings);
        }

        #endregion

        #region HaveChilds

        /// <summary>
        /// Признак что шаг предусматривает возможность наличия дочерних шагов
        /// </summary>
        public virtual bool CanHasChilds
        {
            get { return false; }
        }

        /// <summary>
        /// Признак, что шаг является управляющим, остальные считаются шагами от него.
        /// </summary>
        public virtual bool IsManager { get; }

        /// <summary>
        /// Признак, что шаг является try-catch
        /// </summary>
        public virtual bool IsTryCatch { get; }

        /// <summary>
        /// Признак наличия дочерних шагов
        /// </summary>
        public bool HaveChilds
        {
            // The null check covers a step whose Childs is null; a null collection counts as
            // having no children.
            get { return Childs != null && Childs.Count > 0; }
        }
        #endregion

        #region IsLoop

        /// <summary>
        /// Указывает что данный шаг является циклическим и после его окончания либо ожидаем переход либо начинается выполнение его дочерних шагов
        /// </summary>
        public virtual bool IsLoop { get; }

        #endregion

        #region IsGptAssisted

        /// <summary>
        /// Указывает что данный шаг является gpt assisteд и его нужно подсвечивать соответственно
        /// </summary>
        public virtual bool IsGptAssisted { get; }

        #endregion

        #region CloseTestApp

        /// <summary>
        /// Необходимо ли закрывать тествое приложение перед его запуском
        /// </summary>
        public virtual bool HaveObjectsToClose => false;

        #endregion

        #region Indexes

        /// <summary>
        /// Возвращает индекс данного шага по отношению к родительскому шагу.
        /// </summary>
        /// <remarks>
        /// Если Вам это нужно используйте GlobalIndex.
        /// </remarks>
        public int Index
        {
            // A root reports 0. A step missing from its parent's Childs reports -1, which Detach
            // treats as not attached.
            get { return IsRoot ? 0 : Parent.Childs.IndexOf(this); }
        }

        /// <summary>
        /// Указывает уровень вложенности шага
        /// </summary>
        public int StepLevel
        {
            get
            {
                if (Parent != null)
                {
                    // The level is computed recursively: the root is 0, its children 1, their
                    // children 2.
                    return Parent.StepLevel + 1;
                }

                return 0;
            }
        }

        /// <summary>
        /// Возвращает имя области видимости
        /// </summary>
        public string ScopeName
        {
            get
            {
                // The root and the direct children of the root (parent at level 0) get the
                // script-level name; deeper steps are named from their parent's Title and
                // GlobalIndex.
                if (Parent != null && Parent.StepLevel != 0)
                {
                    return String.Format(LocalizedStrings.VariableScope_ScopeNameFormat, Parent.Title, Parent.GlobalIndex);
                }
                else
                {
                    return LocalizedStrings.VariableScope_ScriptName;
                }
            }
        }

        /// <summary>
        /// Возвращает индекс данного шага по отношению к корневому.
        /// </summary>
        public int GlobalIndex
        {
            get
            {
                if (this.IsRoot)
                {
                    return 0;
                }
                else
                {
                    bool _isPreviousStepsCounted = false;
                    // A depth-first, pre-order count from the root, starting at 1. Example: root →
                    // [A → [A1, A2], B] gives A = 1, A1 = 2, A2 = 3, B = 4, and the root itself is
                    // 0.
                    return CountOfPreviousSteps(RootStep, 0, ref _isPreviousStepsCounted);
                }
            }
        }

        public int LastNestedChildGlobalIndex
        {
            get
            {
                if (!this.HaveChilds)
                {
                    return GlobalIndex;
                }

                // Follows the last child at each level down to a leaf. In the example at
                // GlobalIndex, A yields A2's index 3, and a step with no children yields its own
                // index.
                return Childs[Childs.Count - 1].LastNestedChildGlobalIndex;
            }
        }
        public bool IsAnyNestedChildHasBreakpoint
        {
            get
            {
                // Checks only the direct children first. The step's own breakpoint is not
                // included.
                bool anyNestedChildHasBreakpoint = Childs.Any(x => x.HaveBreakPoint);
                
                if (!anyNestedChildHasBreakpoint)
                {
                    // Runs only when no direct child has a breakpoint, and then descends into each
                    // child's subtree until one is found.
                    return Childs.Any( x => x.IsAnyNestedChildHasBreakpoint);
                }

                return anyNestedChildHasBreakpoint;
            }
        }

        public bool IsAnyNestedChildHasError
        {
            get
            {
                // Built the same way as the breakpoint check, using HaveErrors, so only visible
                // values of descendants count.
                bool anyNestedChildHasError = Childs.Any(x => x.HaveErrors);

                if (!anyNestedChildHasError)
                {
                    return Childs.Any(x => x.IsAnyNestedChildHasError);
                }

                return anyNestedChildHasError;
            }
        }

        /// <summary>
        /// Рекурсивная функция, подсчитывает количество предыдущих шагов
        /// </summary>
        private int CountOfPreviousSteps(AbstractStep rootStep, int countOfSteps, ref bool previousStepsCounted)
        {
            // Once the target has been found deeper in the recursion, the count is returned
            // unchanged so the outer loops stop adding.
            if (previousStepsCounted)
            {
                return countOfSteps;
            }

            // Reaching the target sets the flag; the count returned here is the number of steps
            // visited before it.
            if (rootStep == this)
            {
                previousStepsCounted = true;
                return countOfSteps;
            }

            // Пересчитываем
            if (rootStep.HaveChilds)
            {
                // Children are visited in order, and each child's whole subtree is counted before
                // its next sibling.
                foreach (AbstractStep childStep in rootStep.Childs)
                {
                    // Stops the loop once the target has been found inside an earlier child.
                    if (previousStepsCounted)
                    {
                        break;
                    }
                    countOfSteps = CountOfPreviousSteps(childStep, countOfSteps, ref previousStepsCounted);
                    // Counts the child itself after its subtree. Because this also runs for the
                    // child that is the target, the numbering starts at 1 rather than 0.
                    ++countOfSteps;
                }
            }
            
            return countOfSteps;
        }

        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Инициирует событие пересчета свойства GlobalIndex.
        /// </summary>
        public void RecalculateGlobalIndex()
        {
            RaisePropertyChanged(nameof(GlobalIndex));
        }

        /// <summary>
        /// Инициирует событие пересчета свойства HaveChilds.
        /// </summary>
        public void RecalculateHaveChilds()
        {
            RaisePropertyChanged(nameof(HaveChilds));
        }

        /// <summary>
        /// Инициирует событие пересчета свойства LastNestedChildGlobalIndex.
        /// </summary>
        public void RecalculateLastNestedChildGlobalIndex()
        {
            // The root skips its own notification but still ends the walk, because its Parent is
            // null; every other ancestor is notified on the way up.
            if (!this.IsRoot)
            {
                RaisePropertyChanged(nameof(LastNestedChildGlobalIndex));
            }

            if (Parent != null)
            {
                Parent.RecalculateLastNestedChildGlobalIndex();
            }
        }

        /// <summary>
        /// Инициирует событие пересчета свойства GoToTargetId.
        /// </summary>
        public void RecalculateGoToTargetId()
        {
            RaisePropertyChanged(nameof(GoToTargetId));
        }

        public void NotifyParentsIsAnyNestedChildHasBreakpoint()
        {
            // Walks up from the parent and stops at the root without notifying it, and the step
            // itself is not notified here.
            for (AbstractStep item = Parent; item != null; item = item.Parent)
            {
                if (item.IsRoot)
                {
                    break;
                }
                else
                {
                    item.RaisePropertyChanged(nameof(IsAnyNestedChildHasBreakpoint));
                }
            }
        }
        
        public void NotifyParentsIsAnyNestedChildHasError()
        {
            // Built like the breakpoint walk: ancestors below the root are notified, the root and
            // the step itself are not.
            for (AbstractStep item = Parent; item != null; item = item.Parent)
            {
                if (item.IsRoot)
                {
                    break;
                }
                else
                {
                    item.RaisePropertyChanged(nameof(IsAnyNestedChildHasError));
                }
            }
        }
        #endregion

        #region Инициализация

        /// <summary>
        /// Создает свойство со значением по умолчанию
        /// </summary>
        /// <param name="property">Свойство</param>
        /// <returns>Свойство со значением по умолчанию</returns>
        protected virtual StepPropertyValue BuildDefalultStepPropertyValue(Property property)
        {
            // A hook for derived steps to supply a different initial value when
            // RebuildPropertyValues adds a property that has no stored value.
            return new StepPropertyValue(property);
        }

        private void HandleChildCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // Any change to this step's children can change its own aggregate flags and those of
            // every ancestor below the root, so both levels are refreshed.
            RaisePropertyChanged(nameof(IsAnyNestedChildHasBreakpoint));
            NotifyParentsIsAnyNestedChildHasBreakpoint();
            RaisePropertyChanged(nameof(IsAnyNestedChildHasError));
            NotifyParentsIsAnyNestedChildHasError();
        }
        
        /// <summary>
        /// Перестроение списка значений свойств
        /// </summary>
        private void RebuildPropertyValues()
        {
            // First pass: attaches the current descriptor, matched by name, to each stored value.
            foreach (StepPropertyValue item in this.PropertyValues)
            {
                var property = this.Properties.FirstOrDefault(x => x.Name == item.PropertyName);
                if (property != null)
                {
                    item.Property = property;
                }
            }

            // Удаление свойств, которых нет в описании шага
            foreach (StepPropertyValue stepToDelete in this.PropertyValues.Where(item => item.Property == null).ToList())
            {
                this.PropertyValues.Remove(stepToDelete);
            }

            // Добавление недостающих новых свойства
            if (this.PropertyValues.Count < this.Properties.Count)
            {
                // Matches by descriptor reference, so any descriptor not attached to a value in
                // the first pass gets a default value.
                foreach (var newProperty in this.Properties.Where(prop => !this.PropertyValues.Any(spv => spv.Property == prop)))
                {
                    this.PropertyValues.Add(BuildDefalultStepPropertyValue(newProperty));
                }
            }
        }

        private void RebuildOptions()
        {
            // Uses ParametersOptions, not StepOptions. A step with no selection and at least one
            // entry there starts with option 0.
            if (this.SelectedOptionId == null)
            {
                if (this.ParametersOptions?.Count > 0)
                {
                    this.SelectedOptionId = 0;
                }
            }
            if (this.SelectedOptionId != null)
            {
                // A stored selection is cleared when ParametersOptions is null or empty. Example:
                // a saved id of 2 with an empty list becomes null.
                if (this.ParametersOptions == null || this.ParametersOptions.Count == 0)
                {
                    this.SelectedOptionId = null;
                }
            }
        }

        /// <summary>
        /// Подписка на события изменения свойств шаблона
        /// </summary>
        private void SubscribeToPropertyValues()
        {
            // Attaches value-level handlers and the inner-collection handler for each value
            // present now. Values added later are covered by OnPropertyValues_CollectionChanged.
            foreach (var item in PropertyValues)
            {
                item.PropertyChanged += OnPropertyValue_Changed;
                item.OnValueExpressionChange += Item_OnValueExpressionChange;
                SubscribeToCollectionChanges(item, true);
            }
        }

        /// <summary>
        /// Отписка от события изменения свойств шаблона
        /// </summary>
        private void UnsubscribeToPropertyValues()
        {
            // The mirror of SubscribeToPropertyValues. Passing false to
            // SubscribeToCollectionChanges unhooks and forgets the tracked collection without
            // attaching a new one.
            foreach (var item in PropertyValues)
            {
                item.PropertyChanged -= OnPropertyValue_Changed;
                item.OnValueExpressionChange -= Item_OnValueExpressionChange;
                SubscribeToCollectionChanges(item, false);
            }
        }

        private void SubscribeToCollectionChanges(StepPropertyValue spv, bool subscribe)
        {
            void CollectionChangedHandler(object sender, NotifyCollectionChangedEventArgs e) {
                this.RaisePropertyChanged("Representation");
            }
            // Any collection tracked for this value is detached and forgotten first, so a Value
            // replaced by a new collection does not leave the old one wired.
            if (_collectionEvents.TryGetValue(spv, out INotifyCollectionChanged currentCollection))
            {
                currentCollection.CollectionChanged -= CollectionChangedHandler;
                _collectionEvents.Remove(spv);
            }
            // Attaches only when subscribing and the current Value is an observable collection;
            // adds and removes inside it then refresh Representation.
            if (subscribe && spv.Value is INotifyCollectionChanged newCollection)
            {
                newCollection.CollectionChanged += CollectionChangedHandler;
                _collectionEvents.Add(spv, newCollection);
            }
        }

        /// <summary>
        /// Обработчик изменения коллекции входящих, исходящих и всех свойств шага
        /// </summary>
        private void OnPropertyValues_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Added values get their visibility computed from the current option and are wired
            // into change notifications.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (StepPropertyValue spv in e.NewItems)
                {
                    SetPropertyValueVisibility(spv);
                    spv.PropertyChanged += OnPropertyValue_Changed;
                    spv.OnValueExpressionChange += Item_OnValueExpressionChange;
                    SubscribeToCollectionChanges(spv, true);
                }
            }

            // Removed values are unhooked. Replace, Move and Reset actions are not handled by
            // either branch.
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (StepPropertyValue spv in e.OldItems)
                {
                    SetPropertyValueVisibility(spv);
                    spv.PropertyChanged -= OnPropertyValue_Changed;
                    spv.OnValueExpressionChange -= Item_OnValueExpressionChange;
                    SubscribeToCollectionChanges(spv, false);
                }
            }
        }

        private void OnPropertyValue_Changed(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var spv = sender as StepPropertyValue;
            if (spv != null)
            {
                switch (e.PropertyName)
                {
                    // A value's error state feeds this step's HaveErrors and ErrorString and the
                    // nested-error flags of its ancestors.
                    case nameof(StepPropertyValue.HaveErrors):
                        RaisePropertyChanged(nameof(HaveErrors));
                        NotifyParentsIsAnyNestedChildHasError();
                        RaisePropertyChanged(nameof(ErrorString));
                        break;
                    case nameof(StepPropertyValue.HasWarnings):
                        RaisePropertyChanged(nameof(HasWarnings));
                        RaisePropertyChanged(nameof(WarningString));
                        break;
                    // A new Value may be a different collection, so the inner-collection
                    // subscription is rebuilt for it.
                    case nameof(StepPropertyValue.Value):
                        // Осуществляется подписка на события добавления/удаления элементов дин. коллекции.
                        SubscribeToCollectionChanges(spv, true);
                        break;
                }

                // Runs for every property change of such a value, not only for the cases above; it
                // needs a non-null Property.
                if (spv.Property.IsGoToTargetSelector)
                {
                    RecalculateGoToTargetId();
                }
            }
        }

        /// <summary>
        /// Turns a value-level change into a step-level event at the root. Old values come from the
        /// value's event, and new ones are read from the value when the handler runs.
        /// </summary>
        private void Item_OnValueExpressionChange(object sender, StepPropertyValueEventArgs e)
        {
            RaisePropertyChanged(nameof(Representation));

            var eventArgs = new PropertyValueChangeEventArgs()
            {
                Step = this,
                StepPropertyValue = e.StepPropertyValue,
                OldValue = e.OldValue,
                OldExpression = e.OldExpression,
                OldXPathSettings = e.OldXPathSettings,
                NewValue = e.StepPropertyValue.Value,
                NewExpression = e.StepPropertyValue.Expression,
                NewXPathSettings = e.StepPropertyValue.XPathSettings,
                IsGlobalEvent = e.GlobalEvent
            };
            RaiseRootStepManipulationEvent(step: this, args: eventArgs);
        }

        /// <summary>
        /// Deserialization handler
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // Built here because the constructor and field initializers do not run during
            // DataContractSerializer deserialization.
            _collectionEvents = new Dictionary<StepPropertyValue, INotifyCollectionChanged>();

            // The live collection is built from the saved non-default values; values left at their
            // defaults are added back by RebuildPropertyValues.
            PropertyValues = new ObservableCollection<StepPropertyValue>(SerializingValues);
            // Childs came from the stream, so the constructor's subscription is repeated for it.
            Childs.CollectionChanged += HandleChildCollectionChanged;
            // Saved state has no expanded flag, so every loaded step starts expanded.
            IsExpanded = true;

            // The option must be settled before visibility is computed, because visibility depends
            // on SelectedOptionId.
            RebuildOptions();
            // Runs before the CollectionChanged subscription below, so the values it removes and
            // adds do not go through OnPropertyValues_CollectionChanged.
            RebuildPropertyValues();
            ResetPropertyValueVisibility();
            // The collection handler is attached only after the rebuild; SubscribeToPropertyValues
            // then wires every value in the final set once.
            PropertyValues.CollectionChanged += OnPropertyValues_CollectionChanged;
            SubscribeToPropertyValues();
        }

        /// <summary>
        /// Serialization handler
        /// </summary>
        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            // Only values that differ from their defaults are written, which keeps saved data
            // small; a missing value is recreated with its default on load.
            SerializingValues = new List<StepPropertyValue>(PropertyValues.Where(x => !x.IsDefaultValue));
        }

        /// <summary>
        /// After serialization handler
        /// </summary>
        [OnSerialized]
        private void OnSerialized(StreamingContext context)
        {
            // The temporary list is cleared after writing, so it does not keep references to the
            // values.
            SerializingValues = new List<StepPropertyValue>();
        }
        #endregion

        public void RaiseRepresentationChanged()
        {
            RaisePropertyChanged(nameof(Representation));
        }

	    /// <summary>
	    /// Raised only on the root step: RaiseRootStepManipulationEvent invokes the root's
	    /// handlers, so handlers attached to a nested step receive nothing from these methods.
	    /// </summary>
	    protected internal event EventHandler<StepManipulationEventArgs> OnStepManipulation;

	    protected void RaiseRootStepManipulationEvent(AbstractStep step, StepManipulationEventArgs args)
	    {
            // The root is resolved at the moment of raising, so a step moved into another tree
            // reports to its new root. The sender passed on is the given step, not the root.
            EventHandler<StepManipulationEventArgs> eventHandler = RootStep.OnStepManipulation;
            eventHandler?.Invoke(step, args);
	    }
    }
}
