using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.JWT;
using PrivaVia.Modelling;
using PrivaVia.Utility;
using ProtoBuf;

namespace PrivaVia.Product.F2.Common
{
    public static class EnumTypeItemExtensions
    {
        public static EnumType.EnumTypeItemInfo ToEnumTypeItemInfo(this EnumTypeItem enumTypeItem)
            => new EnumType.EnumTypeItemInfo(enumTypeItem);
    }

    /// <summary>
    /// A common base class used for all enumeration types.
    /// </summary>
    [Serializable]
    [Relation("EnumTypeItems")]
    [ProtoContract]
    public class EnumTypeItem : IComparable, ICollectionViewItemIdentifier, IEquatable<EnumTypeItem>, IAutocompleterModel
	{
        /// <summary>
        /// Static event, so handlers stay subscribed and stay reachable until they are removed.
        /// </summary>
        public static event FlagUpdatedHandler DossierFlagUpdated;

        public static void DoDossierFlagUpdated(object sender, List<EnumTypeItem> flags)
        {
            DossierFlagUpdated?.Invoke(sender, flags);
        }


        public delegate void FlagUpdatedHandler(object sender, List<EnumTypeItem> flags);

		public delegate string LocalizationHandler(string format, params object[] args);

		//Safe way of declaring a dummy function
		private static LocalizeFormatDelegate _dummy = null;
		/// <summary>
		/// Resolves the localizer on first use rather than at type load, and reuses it afterwards.
		/// </summary>
		private static LocalizeFormatDelegate _
		{
			get
			{
				if (_dummy == null)
					_dummy = FileLocalizer.Default.Localize;
				return _dummy;
			}
		}

		/// <summary>
		/// Gets or sets the ID.
		/// </summary>
		/// <value>The ID.</value>
		[Mapping(Field.PrimaryKey)]
		[ProtoMember(1)]
		public int Id { get; set; }

		/// <summary>
		/// Gets or sets the type unique identifier.
		/// </summary>
		/// <value>The type unique identifier.</value>
		[ProtoMember(2)]
		public string TypeId { get; set; } = string.Empty;

		private string _title = string.Empty;

		/// <summary>
		/// Gets or sets the title.
		/// </summary>
		/// <value>The title.</value>
		[ProtoMember(3)]
		public string Title
		{
			get
			{
                // An item flagged undefined always shows the localized "Undefined", whatever title
                // is stored.
                return undefined ? _("Undefined") : _title;
			}
			set
			{
                // Titles are cut to 255 characters, so a 300 character value keeps only its first
                // 255. Null is stored unchanged.
                _title = (value != null && value.Length > 255 ? value.Substring(0, 255) : value);
            }
		}

		/// <summary>
		/// Gets or sets the description.
		/// </summary>
		/// <value>The description.</value>
		[ProtoMember(4)]
		public string Description { get; set; } = string.Empty;

		/// <summary>
		/// Gets or sets the priority.
		/// </summary>
		/// <value>The priority.</value>
		[ProtoMember(5)]
		public int Priority { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="EnumTypeItem"/> is active.
		/// </summary>
		/// <value><c>true</c> if active; otherwise, <c>false</c>.</value>
		[ProtoMember(6)]
		public bool Active { get; set; }

		/// <summary>
		/// Gets or sets the active from date.
		/// </summary>
		/// <value>The active from date.</value>
		[ProtoMember(7)]
		public DateTime? ActiveFromDate { get; set; }

		/// <summary>
		/// Gets or sets the active to date.
		/// </summary>
		/// <value>The active to date.</value>
		[ProtoMember(8)]
		public DateTime? ActiveToDate { get; set; }

		/// <summary>
		/// Gets or sets the parent id.
		/// </summary>
		/// <value>The parent id.</value>
		[ProtoMember(9)]
		public int? ParentId { get; set; }

		/// <summary>
		/// Gets or sets the abbreviation.
		/// </summary>
		/// <value>The abbreviation.</value>
		[ProtoMember(10)]
		public string Abbreviation { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="EnumTypeItem"/> is applicable.
		/// </summary>
		/// <value><c>true</c> if applicable; otherwise, <c>false</c>.</value>
		[ProtoMember(11)]
        public bool Applicable { get; set; }

        /// <summary>
        /// Gets or sets the related color.
        /// </summary>
        /// <value>The related color.</value>
        [ProtoMember(13)]
        public string RelatedColor { get; set; }

        /// <summary>
        /// Used to flag the deletion of an item.
        /// </summary>
        /// <value>The deleted.</value>
        [Mapping(Field.Simple)]
        [ProtoMember(14)]
        public bool Deleted { get; set; }

        /// <summary>
        /// Can be used to identify the item in other systems.
        /// </summary>
        /// <value>The External Id.</value>
        [ProtoMember(15)]
        public string ExternalId { get; set; }

		/// <summary>
		/// Only affects the Title getter. It is not serialized and Equals does not compare it.
		/// </summary>
		public bool undefined = false;

		public bool IsUndefined => undefined;

		/// <summary>
		/// Initializes a new instance of the <see cref="EnumTypeItem"/> class.
		/// </summary>
		public EnumTypeItem()
		{
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EnumTypeItem"/> class.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="title">The title.</param>
        public EnumTypeItem(int id, string title)
		{
			Id = id;
			Title = title;
		}
	
		/// <summary>
		/// Initializes a new instance of the <see cref="EnumTypeItem"/> class.
		/// </summary>
		/// <param name="typeId">The type Id.</param>
		/// <param name="title">The title.</param>
		public EnumTypeItem(string typeId, string title)
		{
			TypeId = typeId;
			Title = title;
		}
		/// <summary>
		/// Returns a <see cref="System.String" /> that represents this instance.
		/// </summary>
		/// <returns>A <see cref="System.String" /> that represents this instance.</returns>
		public override string ToString()
		{
			return Title;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="EnumTypeItem"/> class.
		/// </summary>
		/// <param name="row">The row.</param>
		public EnumTypeItem(DataRow row)
		{
			// The casts throw if a column holds a value of another type. Deleted is always reset
			// to false.
			Id = (int)row.ReadDataRowValue("id");
			TypeId = (string)row.ReadDataRowValue("typeId");
			Title = (string)row.ReadDataRowValue("title");
			Description = (string)row.ReadDataRowValue("description");
			Priority = (int)row.ReadDataRowValue("priority");
			Active = (bool)row.ReadDataRowValue("active");
			ActiveFromDate = (DateTime?)row.ReadDataRowValue("activeFromDate");
			ActiveToDate = (DateTime?)row.ReadDataRowValue("activeToDate");
			ParentId = (int?)row.ReadDataRowValue("parentId");
			Abbreviation = (string)row.ReadDataRowValue("abbreviation");
			Applicable = (bool)row.ReadDataRowValue("applicable");
			RelatedColor = (string)row.ReadDataRowValue("RelatedColor");
            Deleted = false;
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="EnumTypeItem"/> class.
		/// </summary>
		/// <param name="id">The id.</param>
		/// <param name="typeId">The type Id.</param>
		/// <param name="parentId">The parent id.</param>
		/// <param name="title">The title.</param>
		/// <param name="description">The description.</param>
		/// <param name="priority">The priority.</param>
		/// <param name="activeFromDate">The active FROM date.</param>
		/// <param name="activeToDate">The active to date.</param>
		/// <param name="active">if set to <c>true</c> [active].</param>
		/// <param name="abbreviation">The abbreviation.</param>
		/// <param name="applicable">if set to <c>true</c> [applicable].</param>
		/// <param name="relatedColor">The related color.</param>
		public EnumTypeItem(int id, string typeId, int? parentId, string title, string description, int priority, DateTime? activeFromDate, DateTime? activeToDate, bool active, string abbreviation = null, bool applicable = true, string relatedColor = null)
		{
			TypeId = typeId;
			Id = id;
			ParentId = parentId;
			Title = title;
			Description = description;
			Priority = priority;
			ActiveFromDate = activeFromDate;
			ActiveToDate = activeToDate;
			Active = active;
			Abbreviation = abbreviation;
			Applicable = applicable;
			RelatedColor = relatedColor;
            Deleted = false;
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="EnumTypeItem"/> class.  Copy constructor.
		/// </summary>
		/// <param name="src">The source.</param>
		public EnumTypeItem(EnumTypeItem src)
		{
			TypeId = src.TypeId;
			Id = src.Id;
			ParentId = src.ParentId;
			Title = src.Title;
			Description = src.Description;
			Priority = src.Priority;
			ActiveFromDate = src.ActiveFromDate;
			ActiveToDate = src.ActiveToDate;
			Active = src.Active;
			Abbreviation = src.Abbreviation;
			Applicable = src.Applicable;
			RelatedColor = src.RelatedColor;
            ExternalId = src.ExternalId;
            // Deleted is not copied, so a copy of a deleted item comes out undeleted.
            Deleted = false;
        }

		/// <summary>
		/// Determines whether the enum type item/option currently is active.
		/// </summary>
		/// <param name="serverNow">The server now.</param>
		/// <returns><c>true</c> if this instance is active; otherwise, <c>false</c>.</returns>
		public bool IsActive(DateTime serverNow)
		{
			// Both bounds are exclusive: an item whose ActiveFromDate equals serverNow is not yet
			// active. A missing date leaves that side open.
			return Active && (ActiveFromDate ?? DateTime.MinValue) < serverNow && (ActiveToDate ?? DateTime.MaxValue) > serverNow;
		}

		/// <summary>
		/// Lists from enum.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="loc">The localization handler.</param>
		/// <returns>List of EnumTypeItem.</returns>
        public static List<EnumTypeItem> ListFromEnum<T>(LocalizationHandler loc)
        {
            List<EnumTypeItem> rlist = new List<EnumTypeItem>();
            // Any T that is not an enum gives an empty list rather than an error.
            if (typeof (T).BaseType == typeof (Enum))
			{
				var values = Enum.GetValues(typeof(T));
				foreach (var v in values)
				{
					EnumTypeItem newItem = new EnumTypeItem
					{
						Active = true,
						Id = (int) v,
						Title = loc(Enum.GetName(typeof (T), v))
					};
					rlist.Add(newItem);
				}
			}
			return rlist;
		}

		/// <summary>
		/// Compares the current instance with another object of the same type and returns an integer that indicates whether the current instance precedes, follows, or occurs in the same position in the sort order as the other object.
		/// </summary>
		/// <param name="o">An object to compare with this instance.</param>
		/// <returns>
		/// A value that indicates the relative order of the objects being compared. The return value has these meanings: Value Meaning Less than zero This instance precedes <paramref name="o" /> in the sort order. Zero This instance occurs in the same position in the sort order as <paramref name="o" />. Greater than zero This instance follows <paramref name="o" /> in the sort order.
		/// </returns>
		int IComparable.CompareTo(object o)
		{
			// Throws on any object that is not an EnumTypeItem. Ordering is by title, ignoring
			// case, in the current culture.
			var enumTypeItem = (EnumTypeItem)o;
			var titleDescendingComparer = new EnumTypeItemTitleComparer<EnumTypeItem>();
			return titleDescendingComparer.Compare(this, enumTypeItem);
		}

		
		/// <summary>
		/// Gets the priority descending comparer.
		/// </summary>
		/// <returns>EnumTypeItemPriorityComparer.</returns>
		public static EnumTypeItemPriorityComparer<EnumTypeItem> GetEnumTypeItemPriorityComparer()
		{
			return new EnumTypeItemPriorityComparer<EnumTypeItem>();
		}

		/// <summary>
		/// Gets the enum type item title comparer.
		/// </summary>
		/// <returns>EnumTypeItemTitleComparer.</returns>
		public static EnumTypeItemTitleComparer<EnumTypeItem> GetEnumTypeItemTitleComparer()
		{
			return new EnumTypeItemTitleComparer<EnumTypeItem>();
		}

		/// <summary>
		/// Equality by Id alone, for deduplicating items whose other fields differ. Null hashes to
		/// 0.
		/// </summary>
		public class IdEqualityComparer : IEqualityComparer<EnumTypeItem>
		{
			public bool Equals(EnumTypeItem x, EnumTypeItem y)
            {
                if (ReferenceEquals(x, y)) return true;
                if (x is null) return y is null;
                if (y is null) return false;

                return x.Id == y.Id;
            }

            public int GetHashCode(EnumTypeItem obj)
            {
                return obj?.Id ?? 0;
            }
        }

		public class EnumTypeItemPriorityComparer<T> : IComparer<EnumTypeItem>
		{
			public int Compare(EnumTypeItem x, EnumTypeItem y)
			{
				// The difference of two priorities: a positive result means x sorts after y.
				return x.Priority - y.Priority;
			}
		}

		public class EnumTypeItemTitleComparer<T> : IComparer<EnumTypeItem>
		{
			public int Compare(EnumTypeItem x, EnumTypeItem y)
			{
				// Culture-sensitive, so the order can change with the current culture.
				return String.Compare(x.Title, y.Title, StringComparison.CurrentCultureIgnoreCase);
			}
		}

		/// <summary>
		/// Gets an empty singleton, a EnumTypeItem stub with Id 0 and an empty Title
		/// </summary>
		public static EnumTypeItem Empty = new EnumTypeItem();

		public int GetIdentifier()
		{
			return this.Id;
		}

		public bool AreEqual(ICollectionViewItemIdentifier obj)
		{
			var eti = obj as EnumTypeItem;
			// Full field-by-field equality, not equality by Id; GetIdentifier supplies the Id.
			return (eti is object && Equals(eti));
		}

		public bool Equals(EnumTypeItem other)
		{
			// Throws if other is null. Title goes through the getter, so two undefined items
			// compare equal whatever titles they store.
			var s = Id == other.Id &&
				TypeId == other.TypeId &&
				Title == other.Title &&
				Description == other.Description &&
				Priority == other.Priority &&
				Active == other.Active &&
				ActiveFromDate == other.ActiveFromDate &&
				ActiveToDate == other.ActiveToDate &&
				ParentId == other.ParentId &&
				Abbreviation == other.Abbreviation &&
				Applicable == other.Applicable &&
				RelatedColor == other.RelatedColor &&
                Deleted == other.Deleted &&
				ExternalId == other.ExternalId;
			return s;
		}

		public void CleanInstance()
		{
			// Clearing the Id makes the instance look new, for example so it can be inserted again
			// as another row.
			Id = 0;
		}

		[Mapping(Field.Simple)]
		public string SearchText
		{
			get { return Title; }
		}

		/// <summary>
		/// Id -1 keeps this item apart from Empty, whose Id is 0.
		/// </summary>
		public static EnumTypeItem Undefined = new EnumTypeItem(-1, _("Undefined"));
	}
}
