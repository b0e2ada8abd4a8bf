/*
 * Keyed list of KeyValueDisplay items, indexed by each item's Key, so adding a second item with a
 * key already present throws.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BelneVel.SeldeTra.SmartHmi.Common
{
    public class ListElement<TKey, TValue, TComment> : KeyedCollection<TKey, KeyValueDisplay<TKey, TValue, TComment>>
	{
		protected override TKey GetKeyForItem(KeyValueDisplay<TKey, TValue, TComment> item)
		{
			return item.Key;
		}

		public void Add(TKey key, TValue value, TComment comment)
		{
			Add(new KeyValueDisplay<TKey, TValue, TComment>(key, value, comment));
		}

		/// <summary>
		/// Copies only the items whose IsVisible is true, storing the key and value as their
		/// ToString text.
		/// </summary>
		public Dictionary<string, string> GetFieldItems(bool VisibleOnly = true)
		{
			var Lst = new Dictionary<string, string>();

			foreach (var element in this)
			{
				if (element.IsVisible == true)
					Lst.Add(element.Key.ToString(), element.Value.ToString());
			}

			return Lst;
		}

		/// <summary>
		/// Throws KeyNotFoundException when no item has this key.
		/// </summary>
		public TComment Comment(TKey key)
		{
			return this[key].Comment;
		}
	}
}
