namespace Talletro.Client
{
    using System;
    using System.Collections.Generic;
    using System.Text.Json.Serialization;
    using System.Collections.Specialized;
    using System.Collections.ObjectModel;
    using System.Collections;
    using System.ComponentModel;
    using System.Linq;
    using System.ComponentModel.DataAnnotations;
    
    
    /// <summary>
    ///Master-Detail 구조를 연결하는 ModelAdptor를 표현하는 클래스입니다.
    ///</summary>
    public class MasterDetailModelAdaptor<TMaster, TDetail> : IMasterDetailModelAdaptor, IModelAdaptor, System.ComponentModel.INotifyPropertyChanged, System.ComponentModel.DataAnnotations.IValidatableObject where TMaster : Shared.Models.IModelBase where TDetail : Shared.Models.IModelBase
    {
        
        /// <summary>
        ///기본 생성자입니다.
        ///</summary>
        public MasterDetailModelAdaptor()
        {
            // SelectedItems must exist before any handler is attached, because the
            // SelectedItemsChanged accessors cast this collection to ObservableCollection and
            // subscribe to it directly.
            this.SelectedItems = new SelectedItemsCollection(this);
            // The Remove command's enabled state follows the selection, so every change to
            // SelectedItems raises its CanExecuteChanged.
            this.SelectedItemsChanged += OnSelectedItemsChanged;
            this.AddCommand = new System.InstantCommand(AddInternal, CanAddInternal);
            this.AddItemsCommand = new System.InstantCommand(AddItemsInternal, CanAddInternal);
            this.RemoveCommand = new System.InstantCommand(RemoveInternal, CanRemoveInternal);
            // Changing the master current item reloads the detail source through
            // OnCurrentMasterItemChanged. The handler takes EventArgs, and it binds to the typed
            // event through delegate contravariance.
            this.CurrentItemChanged += OnCurrentMasterItemChanged;
            // SelectedDetailItems is a plain ObservableCollection with no owner filter, unlike
            // SelectedItems. It still has to be created before the SelectedDetailItemsChanged
            // handler is attached on the next line.
            this.SelectedDetailItems = new System.Collections.ObjectModel.ObservableCollection<TDetail>();
            this.SelectedDetailItemsChanged += OnSelectedDetailItemsChanged;
            this.AddDetailCommand = new System.InstantCommand(AddDetailInternal, CanAddDetailInternal);
            this.AddDetailsCommand = new System.InstantCommand(AddDetailsInternal, CanAddDetailInternal);
            this.RemoveDetailCommand = new System.InstantCommand(RemoveDetailInternal, CanRemoveDetailInternal);
        }
        
        /// <summary>
        /// The master data source. Current and selected master items must belong to this
        /// collection, which is checked through GetOwner.
        /// </summary>
        private Shared.Models.ModelCollection<TMaster> _ItemsSource;
        
        private TMaster _CurrentItem;
        
        private string _CurrentFieldName;
        
        /// <summary>
        /// 속성 값이 변경될 때 발생하는 이벤트입니다.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        ///픽커블한 아이템들의 데이터원본을 데이터원본을 가져오거나 설정합니다.
        ///</summary>
        public Shared.Models.ModelCollection<TMaster> ItemsSource
        {
            get
            {
                return this._ItemsSource;
            }
            set
            {
                // Reference comparison, so assigning the same collection again clears nothing and
                // raises nothing.
                if ((this._ItemsSource != value))
                {
                    this._ItemsSource = value;
                    // The old selection is cleared before notifying. Items from the previous
                    // source would fail the owner check against the new one.
                    this.SelectedItems.Clear();
                    this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("ItemsSource"));
                    ((System.IInstantCommand)(this.AddCommand)).RaiseCanExecuteChanged();
                    ((System.IInstantCommand)(this.AddItemsCommand)).RaiseCanExecuteChanged();
                    ((System.IInstantCommand)(this.RemoveCommand)).RaiseCanExecuteChanged();
                    // CurrentItem is reset when the new source is null or empty, or does not hold
                    // it, so it never belongs to the previous source.
                    if (((this._ItemsSource?.Count ?? 0) == 0) || this._CurrentItem?.GetOwner() != this._ItemsSource)
                    {
                        // Resetting CurrentItem raises CurrentItemChanged, which reloads the
                        // detail source for the empty master.
                        this.CurrentItem = default;
                        this.SelectedItems.Clear();
                    }
                }
            }
        }
        
        /// <summary>
        ///현재 선택된 아이템들을 나타내는 컬렉션을 가져옵니다.
        ///</summary>
        [System.Text.Json.Serialization.JsonIgnore()]
        [Newtonsoft.Json.JsonIgnore()]
        [System.ComponentModel.DataAnnotations.Schema.NotMapped()]
        public System.Collections.Generic.ICollection<TMaster> SelectedItems { get; }
        
        /// <summary>
        ///픽커블 선택 컬렉션이 변경될 때 발생하는 이벤트입니다.
        ///</summary>
        public event System.Collections.Specialized.NotifyCollectionChangedEventHandler SelectedItemsChanged
        {
            add
            {
                ((System.Collections.ObjectModel.ObservableCollection<TMaster>)(this.SelectedItems)).CollectionChanged += value;
            }
            remove
            {
                ((System.Collections.ObjectModel.ObservableCollection<TMaster>)(this.SelectedItems)).CollectionChanged -= value;
            }
        }
        
        /// <summary>
        ///픽커블한 아이템들 중 현재 포커스를 가진 아이템을 가져오거나 설정합니다.
        ///</summary>
        [System.Text.Json.Serialization.JsonIgnore()]
        [Newtonsoft.Json.JsonIgnore()]
        [System.ComponentModel.DataAnnotations.Schema.NotMapped()]
        public TMaster CurrentItem
        {
            get
            {
                return this._CurrentItem;
            }
            set
            {
                var newValue = value;
                // Equality is tested against the raw value, before the owner check below may turn
                // it into default.
                if ((object.Equals(this._CurrentItem, newValue) != true))
                {
                    // An item that belongs to another collection is not rejected. It becomes
                    // default, so setting a foreign item clears the current item.
                    if (((newValue?.GetOwner() != this.ItemsSource)
                                && (newValue != null)))
                    {
                        newValue = default;
                    }
                    var changingEventArgs = new Client.CurrentItemChangingEventArgs<TMaster>();
                    changingEventArgs.OldValue = this._CurrentItem;
                    changingEventArgs.NewValue = newValue;
                    // Handlers may set Cancel. The field and all later notifications then stay
                    // untouched.
                    this.CurrentItemChanging?.Invoke(this, changingEventArgs);
                    if ((changingEventArgs.Cancel != true))
                    {
                        // The field is assigned before CurrentItemChanged fires, so handlers and
                        // the detail reload read the new CurrentItem.
                        var old = this._CurrentItem;
                        this._CurrentItem = newValue;
                        var changedEventArgs = new Client.CurrentItemChangedEventArgs<TMaster>();
                        changedEventArgs.OldValue = old;
                        changedEventArgs.NewValue = this._CurrentItem;
                        this.CurrentItemChanged?.Invoke(this, changedEventArgs);
                        this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("CurrentItem"));
                        ((System.IInstantCommand)(this.RemoveCommand)).RaiseCanExecuteChanged();
                    }
                }
            }
        }

        /// <summary>
        ///픽커블에 표시할 필드이름을 가져오거나 설정합니다.
        ///</summary>
        [System.Text.Json.Serialization.JsonIgnore()]
        [Newtonsoft.Json.JsonIgnore()]
        [System.ComponentModel.DataAnnotations.Schema.NotMapped()]
        public string CurrentFieldName
        {
            get
            {
                return this._CurrentFieldName;
            }
            set
            {
                // Null and unchanged names are ignored without raising any event.
                if (((value != default)
                            && (string.Equals(this._CurrentFieldName, value) != true)))
                {
                    // Only names of public instance properties of TMaster are accepted. Any other
                    // name is dropped silently and the old value is kept.
                    if ((typeof(TMaster).GetProperty(value) != default))
                    {
                        this.CurrentFieldNameChanging?.Invoke(this, System.EventArgs.Empty);
                        this._CurrentFieldName = value;
                        this.CurrentFieldNameChanged?.Invoke(this, System.EventArgs.Empty);
                        this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("CurrentFieldName"));
                    }
                }
            }
        }

        /// <summary>
        /// 현재 아이템이 변경될 때 발생하는 이벤트입니다.
        /// </summary>
        public event System.EventHandler<Client.CurrentItemChangingEventArgs<TMaster>> CurrentItemChanging;
        
        /// <summary>
        /// 현재 아이템이 변경된 후 발생하는 이벤트입니다.
        /// </summary>
        public event System.EventHandler<Client.CurrentItemChangedEventArgs<TMaster>> CurrentItemChanged;
        
        /// <summary>
        /// 현재 FieldName이 변경되기 전에 발생하는 이벤트입니다.
        /// </summary>
        public event System.EventHandler CurrentFieldNameChanging;
        
        /// <summary>
        /// 현재 FieldName이 변경된 후 발생하는 이벤트입니다.
        /// </summary>
        public event System.EventHandler CurrentFieldNameChanged;
        
        /// <summary>
        ///뷰에서 새로운 항목을 생성할 때 호출할 수 있는 델리게이트를 가져오거나 설정합니다.
        ///</summary>
        /// <value>
        ///null인 경우, OnNewItem 메서드가 대신 호출됩니다.
        ///</value>
        ///<example>
        ///modelAdaptor.OnNewItemDelegate = () => 
        ///{
        ///    var newItem = new Model();
        ///    return newItem;
        ///};
        ///</example>
        [System.Text.Json.Serialization.JsonIgnore()]
        [Newtonsoft.Json.JsonIgnore()]
        [System.ComponentModel.DataAnnotations.Schema.NotMapped()]
        public System.Func<TMaster> OnNewItemDelegate { get; set; }
        
        /// <summary>
        ///아이템이 추가된 후 호출할 수 있는 델리게이트를 가져오거나 설정합니다.
        ///</summary>
        /// <value>
        ///null인 경우, OnAdded 메서드가 대신 호출됩니다.
        ///</value>
        ///<example>
        ///modelAdaptor.OnAddedDelegate = (added_item) => 
        ///{
        ///    added_item.Property1 = 1234;
        ///};
        ///</example>
        [System.Text.Json.Serialization.JsonIgnore()]
        [Newtonsoft.Json.JsonIgnore()]
        [System.ComponentModel.DataAnnotations.Schema.NotMapped()]
        public System.Action<TMaster> OnAddedDelegate { get; set; }
        
        /// <summary>
        ///아이템을 제거하기 위해 호출할 수 있는 델리게이트를 가져오거나 설정합니다.
        ///</summary>
        /// <value>
        ///null인 경우, OnRemove 메서드가 대신 호출됩니다.
        ///</value>
        [System.Text.Json.Serialization.JsonIgnore()]
        [Newtonsoft.Json.JsonIgnore()]
        [System.ComponentModel.DataAnnotations.Schema.NotMapped()]
        public System.Action OnRemoveDelegate { get; set; }
        
        /// <summary>
        /// 뷰에서 새로운 여러 항목을 생성할 때 호출할 수 있는 델리게이트를 가져오거나 설정합니다.
        /// </summary>
        /// <value>
        /// null인 경우, OnNewItems 메서드가 대신 호출됩니다.
        /// </value>
        /// <example>
        /// modelAdaptor.OnNewItemsDelegate = () => 
        /// {
        ///     var newItems = new List<Model>();
        ///     // ... 항목을 newItems에 추가하는 로직
        ///     return newItems;
        /// };
        /// </example>
        [System.Text.Json.Serialization.JsonIgnore()]
        [Newtonsoft.Json.JsonIgnore()]
        [System.ComponentModel.DataAnnotations.Schema.NotMapped()]
        public System.Func<System.Collections.Generic.IEnumerable<TMaster>> OnNewItemsDelegate { get; set; }
        
        /// <summary>
        ///아이템의 추가여부를 결정하기 위해 호출할 수 있는 델리게이트를 가져오거나 설정합니다.
        ///</summary>
        /// <value>
        ///null인 경우, CanAdd 메서드가 대신 호출됩니다.
        ///</value>
        [System.Text.Json.Serialization.JsonIgnore()]
        [Newtonsoft.Json.JsonIgnore()]
        [System.ComponentModel.DataAnnotations.Schema.NotMapped()]
        public System.Func<bool> CanAddDelegate { get; set; }
        
        /// <summary>
        ///아이템의 제거여부를 결정하기 위해 호출할 수 있는 델리게이트를 가져오거나 설정합니다.
        ///</summary>
        /// <value>
        ///null인 경우, CanRemove 메서드가 대신 호출됩니다.
        ///</value>
        [System.Text.Json.Serialization.JsonIgnore()]
        [Newtonsoft.Json.JsonIgnore()]
        [System.ComponentModel.DataAnnotations.Schema.NotMapped()]
        public System.Func<bool> CanRemoveDelegate { get; set; }
        
        /// <summary>
        ///아이템을 추가하는 명령을 가져옵니다.
        ///</summary>
        [System.ComponentModel.DisplayName("추가")]
        [System.Text.Json.Serialization.JsonIgnore()]
        [Newtonsoft.Json.JsonIgnore()]
        [System.ComponentModel.DataAnnotations.Schema.NotMapped()]
        public System.Windows.Input.ICommand AddCommand { get; }
        
        /// <summary>
        ///아이템을 제거하는 명령을 가져옵니다.
        ///</summary>
        [System.ComponentModel.DisplayName("삭제")]
        [System.Text.Json.Serialization.JsonIgnore()]
        [Newtonsoft.Json.JsonIgnore()]
        [System.ComponentModel.DataAnnotations.Schema.NotMapped()]
        public System.Windows.Input.ICommand RemoveCommand { get; }
        
        /// <summary>
        ///여러 아이템을 추가하는 명령을 가져옵니다.
        ///</summary>
        [System.ComponentModel.DisplayName("추가")]
        [System.Text.Json.Serialization.JsonIgnore()]
        [Newtonsoft.Json.JsonIgnore()]
        [System.ComponentModel.DataAnnotations.Schema.NotMapped()]
        public System.Windows.Input.ICommand AddItemsCommand { get; }
        
        /// <summary>
        /// 주어진 항목을 선택하여 CurrentItem으로 설정합니다.
        /// </summary>
        /// <param name="item">선택할 항목입니다. 
        /// TMaster 타입이 아닌 경우, 메서드는 아무 작업도 수행하지 않으며, 리턴 없이 반환됩니다.
        /// TMaster 타입인 항목은 SelectedItems 컬렉션에 추가되고 CurrentItem으로 설정됩니다.
        /// 또한, item이 ItemsSource의 소속 컬렉션과 일치하지 않는 경우에도 작업을 수행하지 않습니다.</param>
        public void SelectItem(object item)
        {
            // The owner check comes first so that the Add below passes the owner filter in
            // SelectedItemsCollection. An item from another source changes nothing, and the
            // existing selection is kept.
            if ((item is TMaster)
                        && ((TMaster)item)?.GetOwner() == this.ItemsSource)
            {
                // Selection is replaced, not extended. Exactly one item stays selected and it is
                // also the current item.
                this.SelectedItems.Clear();
                this.SelectedItems.Add(((TMaster)(item)));
                this.CurrentItem = ((TMaster)(item));
            }
        }

        /// <summary>
        /// 현재 객체의 유효성을 검사하는 메서드입니다.
        /// </summary>
        /// <param name="validationContext">유효성 검사 컨텍스트를 나타내는 매개변수입니다.</param>
        /// <returns>유효성 검사 결과를 나타내는 IEnumerable{ValidationResult} 형식의 값을 반환합니다.</returns>
		public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // Only selected master items are validated. CurrentItem on its own and detail items
            // are not included.
            if (this.SelectedItems != default)
            {
                foreach (var item in this.SelectedItems)
                {
                    // Each item gets its own ValidationContext and result list, so results of one
                    // item never mix with another. TryValidateObject without validateAllProperties
                    // checks only Required attributes.
                    var validationResults = new List<ValidationResult>();
                    if (Validator.TryValidateObject(item, new ValidationContext(item), validationResults) != true)
                    {
                        foreach (var validationResult in validationResults)
                        {
                            // This is a lazy iterator. Validation runs while the results are
                            // enumerated, against the selection as it is at that moment.
                            yield return validationResult;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        ///픽커블의 데이터원본이 null이 아닌 경우, 뷰에서 새로운 항목을 생성할 때 항목을 만들어냅니다.
        ///</summary>
        /// <remarks>
        ///이 메서드는 태스크가 닿는 픽커블에서 항목 추가 명령을 수행할 때 호출됩니다.
        ///픽커블의 데이터원본이 null인 경우, 이 메서드는 바로 끝납니다.
        ///</remarks>
        /// <returns>
        /// 새로 생성된 항목을 반환합니다.
        /// 그렇지 않은 경우 null을 반환합니다.
        /// </returns>
        protected virtual TMaster OnNewItem()
        {
            if ((this.ItemsSource != default))
            {
                // TMaster must have a public parameterless constructor, or Activator throws here.
                // The new item is not yet part of ItemsSource.
                return Activator.CreateInstance<TMaster>();
            }
            return default;
        }
        
        /// <summary>
        ///픽커블 데이터원본이 null이 아닌 경우, 뷰에서 새로운 항목들을 생성할 때 항목들을 만들어냅니다.
        ///</summary>
        /// <remarks>
        ///이 메서드는 태스크가 닿는 픽커블에서 항목 추가 명령을 수행할 때 호출됩니다.
        ///픽커블 데이터원본이 null인 경우, 이 메서드는 바로 끝납니다.
        ///</remarks>
        /// <returns>
        /// 새로 생성된 항목들을 반환합니다.
        /// 그렇지 않은 경우 null을 반환합니다.
        /// </returns>
        protected virtual System.Collections.Generic.IEnumerable<TMaster> OnNewItems()
        {
            // One element is always produced. It is a new instance when a source exists and
            // default otherwise, so the caller's Any() check is true in both cases.
            if ((this.ItemsSource != default))
            {
                yield return Activator.CreateInstance<TMaster>();
            }
            else
            {
                yield return default;
            }
        }
        
        /// <summary>
        ///픽커블에 항목이 추가된 후 호출됩니다.
        ///</summary>
        /// <param name="added">새로운 항목입니다.</param>
        protected virtual void OnAdded(TMaster added)
        {
        }
        
        /// <summary>
        ///픽커블에 항목이 추가될 수 있는지 확인합니다.
        ///</summary>
        /// <returns>
        ///픽커블의 데이터원본이 null이 아닌 경우 true, 그렇지 않은 경우 false를 반환합니다. </returns>
        protected virtual bool CanAdd()
        {
            // The default rule only needs a data source. A selection or a current item is not
            // required.
            return (this.ItemsSource != default);
        }
        
        /// <summary>
        ///픽커블에서 항목을 제거합니다.
        ///</summary>
        protected virtual void OnRemove()
        {
            if ((this.ItemsSource != default))
            {
                // The selection is copied first because removing from ItemsSource can change
                // SelectedItems while it is being iterated.
                var items = this.SelectedItems.ToArray();
                // Selected items take priority over the current item. The current item is removed
                // only when nothing is selected.
                if ((items.Length != 0))
                {
                    foreach (TMaster item in items)
                    {
                        this.ItemsSource.Remove(item);
                    }
                }
                else if ((this.CurrentItem != null))
                {
                    this.ItemsSource.Remove(this.CurrentItem);
                }
            }
        }
        
        /// <summary>
        ///픽커블에서 항목을 제거할 수 있는지 확인합니다.
        ///</summary>
        /// <returns>
        ///픽커블의 데이터원본이 null이 아니고 SelectedItems이 존재하는 경우, 또는 픽커블의 SelectedItem이 null이 아닌 경우 true를 반환합니다.
        ///그 밖의 경우 fasle를 반환합니다.
        ///</returns>
        protected virtual bool CanRemove()
        {
            // && binds tighter than ||. A non-null CurrentItem enables removal even when
            // ItemsSource is null or nothing is selected.
            return (((this.ItemsSource != default)
                        && (this.SelectedItems?.Count > 0)) || (this.CurrentItem != null));
        }

        /// <summary>
        ///픽커블 선택 컬렉션이 변경되었을 때 호출됩니다.
        ///</summary>
        private void OnSelectedItemsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            ((System.IInstantCommand)(this.RemoveCommand)).RaiseCanExecuteChanged();
        }
        
        /// <summary>
        ///픽커블에 항목이 추가될 수 있는지 확인합니다.
        ///</summary>
        private bool CanAddInternal()
        {
            // A delegate fully replaces CanAdd. The source check in CanAdd is then skipped unless
            // the delegate repeats it.
            if ((this.CanAddDelegate != default))
            {
                return this.CanAddDelegate();
            }
            return this.CanAdd();
        }
        
        /// <summary>
        ///픽커블에 항목을 추가합니다.
        ///</summary>
        private void AddInternal()
        {
            TMaster newItem = default;
            
            // 새로운 항목을 추가합니다.
            if ((this.OnNewItemDelegate != default))
            {
                // Returning null from the delegate cancels the add without any change.
                newItem = this.OnNewItemDelegate();
            }
            else
            {
                newItem = this.OnNewItem();
            }

            // 새로 생성된 항목이 null이 아닌 경우, 픽커블에 추가합니다.
            if ((newItem != null))
            {
                // The item is added to ItemsSource before it is selected. SelectedItemsCollection
                // keeps only items whose owner is ItemsSource.
                this.ItemsSource.Add(newItem);
                this.SelectedItems.Clear();
                this.SelectedItems.Add(newItem);
                // CurrentItem is set before the OnAdded hook, so the hook sees the new item as
                // current and the detail source has already been reloaded for it.
                this.CurrentItem = newItem;
                if ((this.OnAddedDelegate != default))
                {
                    this.OnAddedDelegate(newItem);
                }
                else
                {
                    this.OnAdded(newItem);
                }
            }
        }
        
        /// <summary>
        ///여러 항목을 픽커블에 추가합니다.
        ///</summary>
        private void AddItemsInternal()
        {
            // 새로운 항목을 추가합니다.
            IEnumerable<TMaster> newItems = Enumerable.Empty<TMaster>();
            // A delegate fully replaces OnNewItems. A null or empty result adds nothing and keeps
            // the current selection.
            if ((this.OnNewItemsDelegate != default))
            {
                newItems = this.OnNewItemsDelegate();
            }
            else
            {
                newItems = this.OnNewItems();
            }

            // 새로 생성된 항목이 null이 아니고 하나 이상의 요소가 있는 경우, 픽커블에 추가합니다.
            if ((newItems != default)
                        && (newItems.Any() == true))
            {
                // The previous selection is cleared only once new items are known to exist.
                this.SelectedItems.Clear();
                foreach (TMaster item in newItems)
                {
                    // Each item is added to the source before it is selected, for the same owner
                    // filter. When ItemsSource is null the add is skipped, and only items already
                    // owned by a null owner get selected.
                    this.ItemsSource?.Add(item);
                    this.SelectedItems.Add(item);
                }
                // Last() assumes at least one item passed the owner filter. With three new items,
                // the third becomes current and is the only one passed to the OnAdded hook.
                var last = this.SelectedItems.Last();
                this.CurrentItem = last;
                if ((this.OnAddedDelegate != default))
                {
                    this.OnAddedDelegate(last);
                }
                else
                {
                    this.OnAdded(last);
                }
            }
        }
        
        /// <summary>
        ///픽커블에서 항목을 제거합니다.
        ///</summary>
        private void RemoveInternal()
        {
            // A delegate fully replaces OnRemove, including the choice between selected items and
            // the current item.
            if ((this.OnRemoveDelegate != default))
            {
                this.OnRemoveDelegate();
            }
            else
            {
                this.OnRemove();
            }
        }
        
        /// <summary>
        ///픽커블에서 항목을 제거할 수 있는지 확인합니다.
        ///</summary>
        private bool CanRemoveInternal()
        {
            // A delegate fully replaces CanRemove. The command is re-queried on selection, current
            // item and source changes.
            if ((this.CanRemoveDelegate != default))
            {
                return this.CanRemoveDelegate();
            }
            return this.CanRemove();
        }

        /// <summary>
        /// MasterDetailModelAdaptor의 선택된 항목
        /// </summary>
        private class SelectedItemsCollection : System.Collections.ObjectModel.ObservableCollection<TMaster>
        {
            private MasterDetailModelAdaptor<TMaster, TDetail> _ModelAdaptor;
            
            /// <summary>
            /// modelAdaptor 매개변수를 사용하여 SelectedItemsCollection의 새 인스턴스를 초기화합니다.
            /// </summary>
            /// <param name="modelAdaptor">선택 항목의 소속을 확인할 modelAdaptor입니다.</param>
            public SelectedItemsCollection(MasterDetailModelAdaptor<TMaster, TDetail> modelAdaptor) : 
                    base()
            {
                this._ModelAdaptor = modelAdaptor;
            }
            
            ///<inheritdoc/>
            protected override void InsertItem(int index, TMaster item)
            {
                // Owner is compared by reference with ItemsSource as it is at insert time. Items
                // selected earlier are not checked again when the source changes, which is why the
                // ItemsSource setter clears the selection.
                if (item.GetOwner() == this._ModelAdaptor.ItemsSource)
                {
                    base.InsertItem(index, item);
                }
            }

            ///<inheritdoc/>
            protected override void SetItem(int index, TMaster item)
            {
                // A replacement with a foreign item is ignored, and the old item stays at that
                // index.
                if (item.GetOwner() == this._ModelAdaptor.ItemsSource)
                {
                    base.SetItem(index, item);
                }
            }
        }
        
        /// <summary>
        /// The detail data source. It is normally replaced on each master change through
        /// OnLoadDetailItemDelegate.
        /// </summary>
        private Shared.Models.ModelCollection<TDetail> _DetailItemsSource;
        
        private TDetail _CurrentDetailItem;
        
        private string _CurrentDetailFieldName;
        
        /// <summary>
        ///픽커블한 상세 데이터원본을 항목들을 가져오거나 설정합니다.
        ///</summary>
        public Shared.Models.ModelCollection<TDetail> DetailItemsSource
        {
            get
            {
                return this._DetailItemsSource;
            }
            set
            {
                // Reference comparison, so reloading with the same collection instance does not
                // clear the detail selection.
                if ((this._DetailItemsSource != value))
                {
                    this._DetailItemsSource = value;
                    this.SelectedDetailItems.Clear();
                    this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("DetailItemsSource"));
                    ((System.IInstantCommand)(this.AddDetailCommand)).RaiseCanExecuteChanged();
                    ((System.IInstantCommand)(this.AddDetailsCommand)).RaiseCanExecuteChanged();
                    ((System.IInstantCommand)(this.RemoveDetailCommand)).RaiseCanExecuteChanged();
                    // As on the master side, CurrentDetailItem is reset only for a null or empty
                    // detail source.
                    if (((this._DetailItemsSource?.Count ?? 0) == 0))
                    {
                        this.CurrentDetailItem = default;
                        this.SelectedDetailItems.Clear();
                    }
                }
            }
        }
        
        /// <summary>
        ///현재 선택된 상세 항목들을 나타내는 컬렉션을 가져옵니다.
        ///</summary>
        [System.Text.Json.Serialization.JsonIgnore()]
        [Newtonsoft.Json.JsonIgnore()]
        [System.ComponentModel.DataAnnotations.Schema.NotMapped()]
        public System.Collections.Generic.ICollection<TDetail> SelectedDetailItems { get; }
        
        /// <summary>
        ///픽커블 선택된 상세 항목 컬렉션이 변경될 때 발생하는 이벤트입니다.
        ///</summary>
        public event System.Collections.Specialized.NotifyCollectionChangedEventHandler SelectedDetailItemsChanged
        {
            add
            {
                ((System.Collections.ObjectModel.ObservableCollection<TDetail>)(this.SelectedDetailItems)).CollectionChanged += value;
            }
            remove
            {
                ((System.Collections.ObjectModel.ObservableCollection<TDetail>)(this.SelectedDetailItems)).CollectionChanged -= value;
            }
        }
        
        /// <summary>
        ///픽커블한 상세 항목들 중 현재 포커스를 가진 항목을 가져오거나 설정합니다.
        ///</summary>
        [System.Text.Json.Serialization.JsonIgnore()]
        [Newtonsoft.Json.JsonIgnore()]
        [System.ComponentModel.DataAnnotations.Schema.NotMapped()]
        public TDetail CurrentDetailItem
        {
            get
            {
                return this._CurrentDetailItem;
            }
            set
            {
                var newValue = value;
                // Equality is tested before the owner coercion, the same way as CurrentItem.
                if ((object.Equals(this._CurrentDetailItem, newValue) != true))
                {
                    // A detail item owned by another collection turns into default, so it clears
                    // the current detail item.
                    if (((newValue?.GetOwner() != this.DetailItemsSource)
                                && (newValue != null)))
                    {
                        newValue = default;
                    }
                    var changingEventArgs = new Client.CurrentItemChangingEventArgs<TDetail>();
                    changingEventArgs.OldValue = this._CurrentDetailItem;
                    changingEventArgs.NewValue = newValue;
                    this.CurrentDetailItemChanging?.Invoke(this, changingEventArgs);
                    // A cancelled change leaves the field untouched and raises neither the changed
                    // event nor PropertyChanged.
                    if ((changingEventArgs.Cancel != true))
                    {
                        var old = this._CurrentDetailItem;
                        this._CurrentDetailItem = newValue;
                        var changedEventArgs = new Client.CurrentItemChangedEventArgs<TDetail>();
                        changedEventArgs.OldValue = old;
                        changedEventArgs.NewValue = this._CurrentDetailItem;
                        this.CurrentDetailItemChanged?.Invoke(this, changedEventArgs);
                        this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("CurrentDetailItem"));
                        ((System.IInstantCommand)(this.RemoveDetailCommand)).RaiseCanExecuteChanged();
                    }
                }
            }
        }

        /// <summary>
        ///픽커블에 표시할 상세 데이터의 필드이름을 가져오거나 설정합니다.
        ///</summary>
        [System.Text.Json.Serialization.JsonIgnore()]
        [Newtonsoft.Json.JsonIgnore()]
        [System.ComponentModel.DataAnnotations.Schema.NotMapped()]
        public string CurrentDetailFieldName
        {
            get
            {
                return this._CurrentDetailFieldName;
            }
            set
            {
                // Null, unchanged and unknown property names of TDetail are ignored silently.
                if (((value != default)
                            && (string.Equals(this._CurrentDetailFieldName, value) != true)))
                {
                    if ((typeof(TDetail).GetProperty(value) != default))
                    {
                        this.CurrentDetailFieldNameChanging?.Invoke(this, System.EventArgs.Empty);
                        this._CurrentDetailFieldName = value;
                        this.CurrentDetailFieldNameChanged?.Invoke(this, System.EventArgs.Empty);
                        this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("CurrentDetailFieldName"));
                    }
                }
            }
        }

        /// <summary>
        /// 상세 현재 항목이 변경될 때 발생하는 이벤트입니다.
        /// </summary>
        public event System.EventHandler<Client.CurrentItemChangingEventArgs<TDetail>> CurrentDetailItemChanging;
        
        /// <summary>
        /// 상세 현재 항목이 변경된 후 발생하는 이벤트입니다.
        /// </summary>
        public event System.EventHandler<Client.CurrentItemChangedEventArgs<TDetail>> CurrentDetailItemChanged;
        
        /// <summary>
        /// 상세 현재 FieldName이 변경되기 전에 발생하는 이벤트입니다.
        /// </summary>
        public event System.EventHandler CurrentDetailFieldNameChanging;
        
        /// <summary>
        /// 상세 현재 FieldName이 변경된 후 발생하는 이벤트입니다.
        /// </summary>
        public event System.EventHandler CurrentDetailFieldNameChanged;
        
        /// <summary>
        ///현재 항목이 설정되었을 때, 데이터를 DB 등에서 읽고 가져와서 상세 데이터소스에 설정할 때 호출할 수 있는 델리게이트를 가져오거나 설정합니다.
        ///</summary>
        /// <value>
        ///null인 경우, 상세 데이터원본은 null로 설정됩니다.
        ///</value>
        ///<example>
        ///modelAdaptor.OnLoadDetailItemDelegate = (master_item) => 
        ///{
        ///    var items = new ModelCollection<DetailModel>();
        ///    // ... DB에서 읽어와 ModelCollection에 담는 처리
        ///    return items;
        ///};
        ///</example>
        [System.Text.Json.Serialization.JsonIgnore()]
        [Newtonsoft.Json.JsonIgnore()]
        [System.ComponentModel.DataAnnotations.Schema.NotMapped()]
        public System.Func<TMaster, Shared.Models.ModelCollection<TDetail>> OnLoadDetailItemDelegate { get; set; }
        
        /// <summary>
        ///뷰에서 상세 항목을 추가할 때 호출할 수 있는 델리게이트를 가져오거나 설정합니다.
        ///</summary>
        /// <value>
        ///null인 경우, OnNewDetailItem 메서드가 대신 호출됩니다.
        ///</value>
        ///<example>
        ///modelAdaptor.OnNewDetailItemDelegate = (master_item) => 
        ///{
        ///    var newItem = new DetailModel();
        ///    return newItem;
        ///};
        ///</example>

        [System.Text.Json.Serialization.JsonIgnore()]
        [Newtonsoft.Json.JsonIgnore()]
        [System.ComponentModel.DataAnnotations.Schema.NotMapped()]
        public System.Func<TMaster, TDetail> OnNewDetailItemDelegate { get; set; }
        
        /// <summary>
        /// 뷰에서 상세 항목들을 추가할 때 호출할 수 있는 델리게이트를 가져오거나 설정합니다.
        /// </summary>
        /// <value>
        /// null인 경우, OnNewDetailItems 메서드가 대신 호출됩니다.
        /// </value>
        /// <example>
        /// modelAdaptor.OnNewDetailItemsDelegate = (master_item) => 
        /// {
        ///     var newItems = new List<DetailModel>();
        ///     // ... 상세 항목들을 newItems에 추가하는 로직
        ///     return newItems;
        /// };
        /// </example>
        [System.Text.Json.Serialization.JsonIgnore()]
        [Newtonsoft.Json.JsonIgnore()]
        [System.ComponentModel.DataAnnotations.Schema.NotMapped()]
        public System.Func<TMaster, System.Collections.Generic.IEnumerable<TDetail>> OnNewDetailItemsDelegate { get; set; }
        
        /// <summary>
        ///상세 항목이 추가된 후 호출할 수 있는 델리게이트를 가져오거나 설정합니다.
        ///</summary>
        /// <value>
        ///null인 경우, OnAddedDetail 메서드가 대신 호출됩니다.
        ///</value>
        ///<example>
        ///modelAdaptor.OnAddedDetailDelegate = (master_item, added_detail_item) => 
        ///{
        ///    added_detail_item.Property1 = 1234;
        ///};
        ///</example>
        [System.Text.Json.Serialization.JsonIgnore()]
        [Newtonsoft.Json.JsonIgnore()]
        [System.ComponentModel.DataAnnotations.Schema.NotMapped()]
        public System.Action<TMaster, TDetail> OnAddedDetailDelegate { get; set; }
        
        /// <summary>
        ///상세 항목을 제거하기 위해 호출할 수 있는 델리게이트를 가져오거나 설정합니다.
        ///</summary>
        /// <value>
        ///null인 경우, OnRemoveDetail 메서드가 대신 호출됩니다.
        ///</value>
        [System.Text.Json.Serialization.JsonIgnore()]
        [Newtonsoft.Json.JsonIgnore()]
        [System.ComponentModel.DataAnnotations.Schema.NotMapped()]
        public System.Action OnRemoveDetailDelegate { get; set; }

        /// <summary>
        ///상세 항목을 추가할 수 있는지 결정하기 위해 호출할 수 있는 델리게이트를 가져오거나 설정합니다.
        ///</summary>
        /// <value>
        ///null인 경우, CanAddDetail 메서드가 대신 호출됩니다.
        ///</value>
        [System.Text.Json.Serialization.JsonIgnore()]
        [Newtonsoft.Json.JsonIgnore()]
        [System.ComponentModel.DataAnnotations.Schema.NotMapped()]
        public System.Func<bool> CanAddDetailDelegate { get; set; }
        
        /// <summary>
        /// 상세 항목을 제거할 수 있는지 확인하는 데 사용할 수 있는 델리게이트를 가져오거나 설정합니다.
        /// </summary>
        /// <value>
        /// null인 경우, CanRemoveDetail 메서드가 대신 호출됩니다.
        /// </value>
        [System.Text.Json.Serialization.JsonIgnore()]
        [Newtonsoft.Json.JsonIgnore()]
        [System.ComponentModel.DataAnnotations.Schema.NotMapped()]
        public System.Func<bool> CanRemoveDetailDelegate { get; set; }
        
        /// <summary>
        ///상세 항목을 추가하는 명령을 가져옵니다.
        ///</summary>
        [System.ComponentModel.DisplayName("추가")]
        [System.Text.Json.Serialization.JsonIgnore()]
        [Newtonsoft.Json.JsonIgnore()]
        [System.ComponentModel.DataAnnotations.Schema.NotMapped()]
        public System.Windows.Input.ICommand AddDetailCommand { get; }
        
        /// <summary>
        ///상세 여러 항목을 추가하는 명령을 가져옵니다.
        ///</summary>
        [System.ComponentModel.DisplayName("추가")]
        [System.Text.Json.Serialization.JsonIgnore()]
        [Newtonsoft.Json.JsonIgnore()]
        [System.ComponentModel.DataAnnotations.Schema.NotMapped()]
        public System.Windows.Input.ICommand AddDetailsCommand { get; }
        
        /// <summary>
        ///상세 항목을 제거하는 명령을 가져옵니다.
        ///</summary>
        [System.ComponentModel.DisplayName("삭제")]
        [System.Text.Json.Serialization.JsonIgnore()]
        [Newtonsoft.Json.JsonIgnore()]
        [System.ComponentModel.DataAnnotations.Schema.NotMapped()]
        public System.Windows.Input.ICommand RemoveDetailCommand { get; }
        
        /// <summary>
        /// 주어진 상세 항목을 선택하여 CurrentDetailItem으로 설정합니다.
        /// </summary>
        /// <param name="item">선택할 상세 항목입니다. 
        /// TDetail 타입이 아닌 경우, 메서드는 아무 작업도 수행하지 않으며, 리턴 없이 반환됩니다.
        /// TDetail 타입인 항목은 SelectedDetailItems 컬렉션에 추가되고 CurrentDetailItem으로 설정됩니다.
        /// 또한, item이 DetailItemsSource의 소속 컬렉션과 일치하지 않는 경우에도 작업을 수행하지 않습니다.</param>
        public void SelectDetailItem(object item)
        {
            // The owner check guards against selecting a detail item that is not in the current
            // DetailItemsSource. Such a call changes nothing.
            if ((item is TDetail)
                        && ((TDetail)item)?.GetOwner() == this.DetailItemsSource)
            {
                // Replaces the detail selection with the single item and makes it current.
                this.SelectedDetailItems.Clear();
                this.SelectedDetailItems.Add(((TDetail)(item)));
                this.CurrentDetailItem = ((TDetail)(item));
            }
        }

        /// <summary>
        /// 현재 아이템이 변경되었을 때 호출됩니다.
        /// </summary>
        private void OnCurrentMasterItemChanged(object sender, System.EventArgs e)
        {
            // 상세 항목에 대한 추가 명령 및 추가 여러 항목 명령을 다시 확인합니다.
            ((System.IInstantCommand)(this.AddDetailCommand))?.RaiseCanExecuteChanged();
            ((System.IInstantCommand)(this.AddDetailsCommand))?.RaiseCanExecuteChanged();

            // Without a load delegate the detail source becomes null. Through the setter, that
            // also clears the detail selection and CurrentDetailItem.
            Shared.Models.ModelCollection<TDetail> items = default;
            
            // 현재 항목이 설정되었을 때, 데이터를 DB 등에서 읽고 가져와서 상세 데이터소스를 설정합니다.
            if ((this.OnLoadDetailItemDelegate != default))
            {
                // The delegate also runs when CurrentItem has become default, so it must accept a
                // null master.
                items = this.OnLoadDetailItemDelegate(this.CurrentItem);
            }
            // The detail source is assigned after the Add commands were re-queried. Those commands
            // depend on CurrentItem, not on the detail source.
            this.DetailItemsSource = items;
        }
        
        /// <summary>
        ///현재 항목이 null이 아닌 경우, 뷰에서 상세 항목을 추가할 때 항목을 만들어냅니다.
        ///</summary>
        /// <remarks>
        ///이 메서드는 픽커블에서 상세 항목 추가 명령을 수행할 때 호출됩니다.
        ///현재 항목이 null인 경우, 이 메서드는 바로 끝납니다.
        ///</remarks>
        /// <returns>
        /// 새로 생성된 상세 항목을 반환합니다.
        /// 그렇지 않은 경우 null을 반환합니다.
        /// </returns>
        protected virtual TDetail OnNewDetailItem(TMaster master)
        {
            // The master argument is not used. The check reads CurrentItem, which is the same
            // value the callers pass.
            if ((this.CurrentItem != null))
            {
                return Activator.CreateInstance<TDetail>();
            }
            return default;
        }
        
        /// <summary>
        ///현재 항목이 null이 아닌 경우, 뷰에서 상세 항목들을 추가할 때 항목들을 만들어냅니다.
        ///</summary>
        /// <remarks>
        ///이 메서드는 픽커블에서 상세 항목 추가 명령을 수행할 때 호출됩니다.
        ///현재 항목이 null 인 경우, 이 메서드는 바로 끝납니다.
        ///</remarks>
        /// <returns>
        /// 새로 생성된 상세 항목들을 반환합니다.
        /// 그렇지 않은 경우 null을 반환합니다.
        /// </returns>
        protected virtual System.Collections.Generic.IEnumerable<TDetail> OnNewDetailItems(TMaster master)
        {
            // Like OnNewItems, this always yields one element, possibly default, so the caller's
            // Any() is true.
            if ((this.CurrentItem != null))
            {
                yield return Activator.CreateInstance<TDetail>();
            }
            else
            {
                yield return default;
            }
        }
        
        /// <summary>
        ///픽커블에 상세 항목이 추가된 후 호출됩니다.
        ///</summary>
        /// <param name="added">새로운 상세 항목입니다.</param>
        protected virtual void OnAddedDetail(TMaster master, TDetail added)
        {
        }
        
        /// <summary>
        ///픽커블에 항목이 추가될 수 있는지 확인합니다.
        ///</summary>
        /// <returns>
        ///현재 항목이 null이 아닌 경우 true, 그렇지 않은 경우 false를 반환합니다. </returns>
        protected virtual bool CanAddDetail()
        {
            // Adding details requires a current master. Whether DetailItemsSource exists does not
            // matter.
            return (this.CurrentItem != null);
        }
        
        /// <summary>
        ///픽커블에서 상세 항목을 제거합니다.
        ///</summary>
        protected virtual void OnRemoveDetail()
        {
            if ((this.DetailItemsSource != default))
            {
                // The detail selection is copied first because removals may change
                // SelectedDetailItems while it is being iterated.
                var items = this.SelectedDetailItems.ToArray();
                if ((items.Length != 0))
                {
                    foreach (TDetail item in items)
                    {
                        this.DetailItemsSource.Remove(item);
                    }
                }
                else if ((this.CurrentDetailItem != null))
                {
                    this.DetailItemsSource.Remove(this.CurrentDetailItem);
                }
            }
        }
        
        /// <summary>
        ///픽커블에서 상세 항목을 제거할 수 있는지 확인합니다.
        ///</summary>
        /// <returns>
        ///픽커블의 상세 SelectedItem이 null이 아니거나 상세 SelectedItems이 존재하는 경우, true를 반환합니다.
        ///픽커블의 상세 SelectedItems이 비어있거나 null일 경우 픽커블의 상세 SelectedItem이 null이면, fasle를 반환합니다.
        ///</returns>
        protected virtual bool CanRemoveDetail()
        {
            // DetailItemsSource is not part of this rule. A current detail item or a non-empty
            // detail selection is enough.
            return (((this.SelectedDetailItems?.Count > 0) || (this.CurrentDetailItem != null)));
        }
        
        /// <summary>
        ///픽커블 상세 선택 컬렉션이 변경되었을 때 호출됩니다.
        ///</summary>
        private void OnSelectedDetailItemsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            ((System.IInstantCommand)(this.RemoveDetailCommand)).RaiseCanExecuteChanged();
        }
        
        /// <summary>
        ///픽커블에 상세 항목을 추가합니다.
        ///</summary>
        private void AddDetailInternal()
        {
            TDetail newItem = default;

            // 새로운 항목을 추가합니다.
            if ((this.OnNewDetailItemDelegate != default))
            {
                // The current master is passed so the delegate can link the new detail to it. A
                // null result cancels the add.
                newItem = this.OnNewDetailItemDelegate(this.CurrentItem);
            }
            else
            {
                newItem = this.OnNewDetailItem(this.CurrentItem);
            }

            // 새로 생성된 항목이 null이 아닌 경우, 픽커블에 추가합니다.
            if ((newItem != null))
            {
                // When the detail source is null the add is skipped, but the item is still
                // selected and made current. SelectedDetailItems has no owner filter.
                this.DetailItemsSource?.Add(newItem);
                this.SelectedDetailItems.Clear();
                this.SelectedDetailItems.Add(newItem);
                // When the item is not in DetailItemsSource, the setter turns it into default. The
                // add hook then still receives the new item.
                this.CurrentDetailItem = newItem;
                if ((this.OnAddedDetailDelegate != default))
                {
                    this.OnAddedDetailDelegate(this.CurrentItem, newItem);
                }
                else
                {
                    this.OnAddedDetail(this.CurrentItem, newItem);
                }
            }
        }
        
        /// <summary>
        ///상세 여러 항목을 픽커블에 추가합니다.
        ///</summary>
        private void AddDetailsInternal()
        {
            // 새로운 항목을 추가합니다.
            IEnumerable<TDetail> newItems = Enumerable.Empty<TDetail>();
            if ((this.OnNewDetailItemsDelegate != default))
            {
                // The delegate receives the current master, which may be null if the CanAddDetail
                // rule was replaced.
                newItems = this.OnNewDetailItemsDelegate(this.CurrentItem);
            }
            else
            {
                newItems = this.OnNewDetailItems(this.CurrentItem);
            }

            // 새로 생성된 항목이 null이 아니고 하나 이상의 요소가 있는 경우, 픽커블에 추가합니다.
            if ((newItems != default)
                        && (newItems.Any() == true))
            {
                this.SelectedDetailItems.Clear();
                foreach (TDetail item in newItems)
                {
                    this.DetailItemsSource?.Add(item);
                    this.SelectedDetailItems.Add(item);
                }
                // SelectedDetailItems keeps every item added here. The last generated item becomes
                // current and is the only one passed to the add hook.
                var last = this.SelectedDetailItems.Last();
                this.CurrentDetailItem = last;
                if ((this.OnAddedDetailDelegate != default))
                {
                    this.OnAddedDetailDelegate(this.CurrentItem, last);
                }
                else
                {
                    this.OnAddedDetail(this.CurrentItem, last);
                }
            }
        }
        
        /// <summary>
        ///픽커블에 항목이 추가될 수 있는지 확인합니다.
        ///</summary>
        private bool CanAddDetailInternal()
        {
            // A delegate fully replaces CanAddDetail, including its need for a current master.
            if ((this.CanAddDetailDelegate != default))
            {
                return this.CanAddDetailDelegate();
            }
            return this.CanAddDetail();
        }
        
        /// <summary>
        ///픽커블에서 상세 항목을 제거합니다.
        ///</summary>
        private void RemoveDetailInternal()
        {
            // A delegate fully replaces OnRemoveDetail.
            if ((this.OnRemoveDetailDelegate != default))
            {
                this.OnRemoveDetailDelegate();
            }
            else
            {
                this.OnRemoveDetail();
            }
        }
        
        /// <summary>
        ///픽커블에서 상세 항목을 제거할 수 있는지 확인합니다.
        ///</summary>
        private bool CanRemoveDetailInternal()
        {
            // A delegate fully replaces CanRemoveDetail. The command is re-queried when the detail
            // selection, current detail item or detail source changes.
            if ((this.CanRemoveDetailDelegate != default))
            {
                return this.CanRemoveDetailDelegate();
            }
            return this.CanRemoveDetail();
        }
    }
}
