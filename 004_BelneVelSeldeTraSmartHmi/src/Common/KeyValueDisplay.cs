/*
 * Immutable key, value and comment triple for display lists; only IsVisible can change, and it
 * starts true.
 */
namespace BelneVel.SeldeTra.SmartHmi.Common
{
    public class KeyValueDisplay<TKey, TValue, TComment>
	{
		public KeyValueDisplay(TKey key, TValue value, TComment comment)
		{
			Key = key;
			Value = value;
			Comment = comment;
            IsVisible = true;
        }

		public TKey Key { get; }
		public TValue Value { get; }
		public TComment Comment { get; }

        public bool IsVisible { get; set; }
	}
}
