/*
 * A BindingList that a grid can sort by column and narrow with a single propName = 'value' filter.
 * Sorting reorders the inner list in place with a comparer driven by the chosen property and
 * direction, then raises one Reset. Filtering copies the items shown before the filter into
 * UnfilteredList, rebuilds the visible items from the matches, and restores that copy when Filter
 * is set to null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Commons
{
	public class SortableBindingList<T> : BindingList<T>, IBindingListView where T : class
	{
		private bool _isSorted;
		private ListSortDirection _sortDirection = ListSortDirection.Ascending;
		private PropertyDescriptor _sortProperty;

		public SortableBindingList()
		{
			this.ListChanged += FilteredListView_ListChanged;
		}

		public SortableBindingList(IList<T> list)
			: base(list)
		{
			this.ListChanged += FilteredListView_ListChanged;
		}

		protected override bool SupportsSortingCore
		{
			get
			{
				return true;
			}
		}

		protected override bool IsSortedCore
		{
			get
			{
				return _isSorted;
			}
		}


		protected override ListSortDirection SortDirectionCore
		{
			get
			{
				return _sortDirection;
			}
		}

		protected override PropertyDescriptor SortPropertyCore
		{
			get
			{
				return _sortProperty;
			}
		}

		protected override void RemoveSortCore()
		{
			_sortDirection = ListSortDirection.Ascending;
			_sortProperty = null;
			_isSorted = false;
		}

		/// <summary>
		/// Items are only reordered when the wrapped list is a List&lt;T&gt;; a list of another
		/// kind passed to the constructor, such as an array, keeps its order, though the property
		/// and direction are still recorded.
		/// </summary>
		protected override void ApplySortCore(PropertyDescriptor prop, ListSortDirection direction)
		{
			_sortProperty = prop;
			_sortDirection = direction;

			List<T> itemsList = this.Items as List<T>;

			if (itemsList == null)
			{
				return;
			}

			itemsList.Sort(Compare);

			_isSorted = true;
			//fire an event that the list has been changed.
			OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
		}

		public void ApplySort(ListSortDescriptionCollection sorts)
		{
			throw new NotSupportedException();
		}

		public ListSortDescriptionCollection SortDescriptions
		{
			get { return null; }
		}

		public bool SupportsAdvancedSorting
		{
			get { return false; }
		}

		private int Compare(T lhs, T rhs)
		{
			// Descending order negates the ascending result, so nulls, which sort first when
			// ascending, sort last.
			var result = OnComparison(lhs, rhs);
			//invert if descending
			if (_sortDirection == ListSortDirection.Descending)
			{
				result = -result;
			}
			return result;
		}


		private int OnComparison(T lhs, T rhs)
		{
			// Items or values that are null rank below any value. A value that implements
			// IComparable uses its own CompareTo; other values count as equal when Equals says so
			// and are otherwise ordered by their ToString text.
			object lhsValue = lhs == null ? null : _sortProperty.GetValue(lhs);
			object rhsValue = rhs == null ? null : _sortProperty.GetValue(rhs);
			if (lhsValue == null)
			{
				return (rhsValue == null) ? 0 : -1; //nulls are equal
			}
			if (rhsValue == null)
			{
				return 1; //first has value, second doesn't
			}

			if (lhsValue is IComparable)
			{
				return ((IComparable)lhsValue).CompareTo(rhsValue);
			}

			if (lhsValue.Equals(rhsValue))
			{
				return 0; //both are the same
			}

			//not comparable, compare ToString
			return lhsValue.ToString().CompareTo(rhsValue.ToString());
		}

		private List<T> unfilteredListValue = new List<T>();

		public List<T> UnfilteredList { get { return unfilteredListValue; } }

		public bool SupportsFiltering
		{
			get
			{
				return true;
			}
		}

		public void RemoveFilter()
		{
			if (this.Filter != null)
				this.Filter = null;
		}

		private string filterPropertyNameValue;
		public string FilterPropertyName { get { return filterPropertyNameValue; } }

		private object filterCompareValue;
		public object FilterCompare { get { return filterCompareValue; } }

		private string filterValue = null;
		public string Filter
		{
			//[propname] = 'value'
			get
			{
				return filterValue;
			}
			set
			{
				// Null restores the saved unfiltered items, an empty string changes nothing, and
				// any other value must hold exactly one clause such as [Status] = 'Open', or an
				// ArgumentException is thrown. Change events are suspended while items are
				// rebuilt, so bound controls get a single Reset at the end.
				if (filterValue != value) //then a new filter has been spec'd
				{
					RaiseListChangedEvents = false; //suspend the Reset event
					try
					{
					if (value == null) //remove the filter
					{
						this.ClearItems();
						foreach (T item in unfilteredListValue)
							this.Items.Add(item);

						filterValue = value; //store the new value
					}
					else if (value == "") //essentially don't filter
					{
					}
					else
					{
						//see if it's valid
						int matches = System.Text.RegularExpressions.Regex.Matches(value, @"[?[\w ]+]? ?[=] ?'?[\w|/: ]+'?", System.Text.RegularExpressions.RegexOptions.Singleline).Count;
						if (matches == 1 && value != "")
						{
							// The items shown now become the unfiltered copy, so a second filter
							// set without first clearing the filter is applied to the already
							// filtered items.
							string previousFilter = filterValue;
							filterValue = value;
							try
							{
								GetFilterParts();
							}
							catch
							{
								filterValue = previousFilter;
								throw;
							}
							unfilteredListValue.Clear();
							unfilteredListValue.AddRange(this.Items);
							ApplyFilter();
						}
						else if (matches > 1)
						{
							throw new ArgumentException("Multi-columnfiltering is not implemented.");
						}
						else
						{
							throw new ArgumentException("Filter is notin the format: propName = 'value'.");
						}
					}
					}
					finally
					{
						RaiseListChangedEvents = true;
					}
					OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
				}
			}
		}

		void FilteredListView_ListChanged(object sender, ListChangedEventArgs e)
		{
			if (string.IsNullOrEmpty(filterValue))
				return;
			if (e.ListChangedType == ListChangedType.ItemAdded)
				unfilteredListValue.Add(this[e.NewIndex]);
		}

		protected override void RemoveItem(int index)
		{
			if (!string.IsNullOrEmpty(filterValue))
				unfilteredListValue.Remove(this[index]);
			base.RemoveItem(index);
		}

		void ApplyFilter()
		{
			//build the new filtered list
			unfilteredListValue.Clear();
			unfilteredListValue.AddRange(this.Items);
			List<T> filteredItems = new List<T>();
			PropertyDescriptor propDesc = TypeDescriptor.GetProperties(typeof(T))[FilterPropertyName];
			if (propDesc != null)
			{
				// Each search resumes one past the last hit, collecting every matching item in
				// list order until FindCore returns -1.
				int foundIndex = -1;
				do
				{
					foundIndex = FindCore(foundIndex + 1, propDesc, FilterCompare);
					if (foundIndex != -1)
					{
						filteredItems.Add(this[foundIndex]);
					}
				} while (foundIndex != -1);
			}
			this.ClearItems();
			if (filteredItems != null && filteredItems.Count > 0)
				foreach (T item in filteredItems)
				{
					this.Add(item);
				}
		}

		protected int FindCore(int startIndex, PropertyDescriptor prop, object key)
		{
			// Scans from startIndex and returns the first index whose property value Equals key,
			// or -1; a null key never matches.
			System.Reflection.PropertyInfo propInfo = typeof(T).GetProperty(prop.Name);

			if (key != null)
			{
				T item;
				for (int i = startIndex; i < this.Count; ++i)
				{
					item = Items[i];
					if (key.Equals(propInfo.GetValue(item, null)))
						return i;
				}
			}
			return -1;
		}

		public void GetFilterParts()
		{
			// For [Qty] = '5' the name becomes Qty and the text 5 goes through the property type's
			// TypeConverter, giving an int 5 when Qty is an int, so FindCore compares values of
			// the same type.
			string[] keyValue = Filter.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
			filterPropertyNameValue = keyValue[0].Replace("[", "").Replace("]", "").Trim();
			PropertyDescriptor propDesc = TypeDescriptor.GetProperties(typeof(T))[filterPropertyNameValue.ToString()];
			if (propDesc != null)
			{
				try
				{
					TypeConverter cvt = TypeDescriptor.GetConverter(propDesc.PropertyType);
					filterCompareValue = cvt.ConvertFromString(keyValue[1].Replace("'", "").Trim());
				}
				catch (NotSupportedException)
				{
					throw new ArgumentException("Specified filter value " + FilterCompare + " can not be converted from string..."
							+ "Implement a type converter for " + propDesc.PropertyType.ToString());
				}
			}
			else { throw new ArgumentException("Specified property '" + FilterPropertyName + "' is not found on type " + typeof(T).Name + "."); }
		}
	}
}
