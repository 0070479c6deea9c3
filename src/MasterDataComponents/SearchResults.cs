/*
 * Wraps one search hit, which can be a master-data item, a tag item, or both, so that a list view
 * can bind to it and show a selection highlight. When either wrapped object supports change
 * notification, its events are relayed under the same property name. Every relayed or local change
 * marks the wrapper dirty while there are listeners.
 */
using System.Windows.Media;
using System.ComponentModel;
using System.Runtime.CompilerServices;


namespace MasterDataComponents
{

    public class SearchResults<TMasterDataType, TMasterDataTagType>: INotifyPropertyChanged
    {
        private TMasterDataType     m_MasterData;
        private TMasterDataTagType  m_MasterDataTag;
        private bool m_IsDirty;
        private bool m_bIsSelected;

        /// <summary>
        /// These are shared per wrapper and can be replaced. SelectionBrush returns these instances
        /// instead of creating new brushes.
        /// </summary>
        public SolidColorBrush DefaultSelectedColorBrush { get; set; } = new SolidColorBrush(Colors.Black);
        public SolidColorBrush DefaultNotSelectedColorBrush { get; set; } = new SolidColorBrush(Colors.Transparent);

        public SearchResults(TMasterDataType masterData, TMasterDataTagType masterDataTag)
        {
            // PropertyChanged has no subscribers during construction, so this assignment raises
            // nothing and leaves IsDirty false.
            MasterData = masterData;
            if (MasterData != null)
            {
                // The subscription is made only here, for the objects passed to the constructor.
                // Values assigned later through the setters are not listened to.
                if(MasterData is INotifyPropertyChanged)
                {
                    ((INotifyPropertyChanged)MasterData).PropertyChanged += SearchResults_PropertyChanged;
                }
            }
            MasterDataTag = masterDataTag;
            if (MasterDataTag != null)
            {
                if (MasterDataTag is INotifyPropertyChanged)
                {
                    ((INotifyPropertyChanged)MasterDataTag).PropertyChanged += SearchResults_PropertyChanged;
                }
            }
        }

        private void SearchResults_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The event is relayed through NotifyPropertyChanged, so a change inside a wrapped
            // object also sets this wrapper's dirty flag. A relayed "IsDirty" is raised under the
            // wrapper's own IsDirty, whose value is the wrapper's flag.
            NotifyPropertyChanged(e.PropertyName);
        }

        public virtual bool IsMasterData
        {
            get
            { 
                // For a value-type argument this comparison is always true. Both IsMasterData and
                // IsMasterDataTag can be true at once.
                return (MasterData != null);
            }
        }

        public virtual bool IsMasterDataTag
        {
            get
            {
                return (MasterDataTag != null);
            }
        }

        public virtual TMasterDataType MasterData
        {
            get
            {
                return m_MasterData;
            }

            set
            {
                m_MasterData = value;
                NotifyPropertyChanged("MasterData");
                NotifyPropertyChanged("IsMasterData");
                NotifyPropertyChanged("IsMasterDataTag");
            }
        }

        public virtual TMasterDataTagType MasterDataTag
        {
            get
            {
                return m_MasterDataTag;
            }

            set
            {
                m_MasterDataTag = value;
                NotifyPropertyChanged("MasterDataTag");
                NotifyPropertyChanged("IsMasterDataTag");
                NotifyPropertyChanged("IsMasterData");
            }
        }


        /// <summary>
        /// Gets whether the object is dirty (i.e. has changes since the last save or not)
        /// and sets it
        /// </summary>
        public bool IsDirty
        {
            get { return m_IsDirty; }
            set
            {
                m_IsDirty = value;
                NotifyPropertyChanged(nameof(IsDirty));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                // Same rule as in MasterDataBase: the first non-IsDirty change sets IsDirty first.
                // The name check stops the nested IsDirty notification from recursing.
                if (!m_IsDirty && propertyName != nameof(IsDirty))
                {
                    // Set dirty flag if not already set (but not when the flag itself is cleared).
                    IsDirty = true;
                }
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public virtual bool IsSelected
        {
            get
            {
                return m_bIsSelected;
            }

            set
            {
                m_bIsSelected = value;
                NotifyPropertyChanged("IsSelected");
                NotifyPropertyChanged("SelectionBrush");
            }
        }

        public SolidColorBrush SelectionBrush
        {
            get
            {
                if (IsSelected)
                {
                    return DefaultSelectedColorBrush;
                }
                else
                {
                    return DefaultNotSelectedColorBrush;
                }
            }
        }
    }
}
