namespace BelneVel.Variables.SmartHmi.Data
{
    /// <summary>
    /// These keys are returned by ValidValue, stored in a parameter's error table and then looked
    /// up in Environment.Resources.Strings. Each value equals its constant's name, so the resource
    /// texts must use the same keys.
    /// </summary>
    public class ValidationErrorKey
    {
        /// <summary>
        /// Valeur Null
        /// </summary>
        public const string NullValue = "NullValue";
        /// <summary>
        /// Valeur non connue dans la liste des valeurs proposées
        /// </summary>
        public const string UnknowSelectValue = "UnknowSelectValue";
        /// <summary>
        /// Valeur trop grande par rapport à la valeur maximale attendue
        /// </summary>
        public const string UpperOutOfRange = "UpperOutOfRange";
        /// <summary>
        /// Valeur trop petite par rapport à la valeur minimale attendue
        /// </summary>
        public const string LowerOutOfRange = "LowerOutOfRange";
        /// <summary>
        /// Valeur trop grande (char) par rapport à la valeur maximale attendue
        /// </summary>
        public const string UpperOutOfRangeChar = "UpperOutOfRangeChar";
        /// <summary>
        /// Valeur de depart incoherente car superieur à la valeur de fin
        /// </summary>
        public const string StartSupToEndIndex = "StartSupToEndIndex";
        /// <summary>
        /// Ecart de formatage Element null dans une enumeration
        /// </summary>
        public const string NullEnumItem = "NullEnumItem";
        /// <summary>
        /// Ecart de formatage Enumeration null
        /// </summary>
        public const string NullEnumeration = "NullEnumeration";
        /// <summary>
        /// Ecart de formatage Element non unique dans une enumeration
        /// </summary>
        public const string NotUniqueEnumItem = "NotUniqueEnumItem";
        /// <summary>
        /// Ecart de formatage Element sans valeur dans une enumeration
        /// </summary>
        public const string NotCarValidEnumItem = "NotCarValidEnumItem";
        /// <summary>
        /// Ecart de formatage Element sur la valeur d un enumeration qui ne
        /// permet pas d identifier si la valeur est type char ou int
        /// </summary>
        public const string UpperCharEnumItem = "UpperCharEnumItem";
        /// <summary>
        /// Ecart de formatage Element utilisant un mot clef
        /// </summary>
        public const string IsKeywordEnumItem = "IsKeywordEnumItem";
        /// <summary>
        /// Ecart concernant la gestion des range pour les signaux
        /// </summary>
        public const string SignalBitsLength = "SignalBitsLength";
        /// <summary>
        /// Ecart concernant la gestion des range pour les signaux
        /// </summary>
        public const string SignalBitsMinimum = "SignalBitsMinimum";
    }

    /// <summary>
    /// Bit range of a signal, a start index with an optional end index. A null end index is kept as
    /// null.
    /// </summary>
    public struct Signal
    {
        public uint StartIndex { get; set; }

        public uint? EndIndex { get; set; }

        public static Signal Create(uint startIndex, uint? endIndex)
        {
            return new Signal() { StartIndex = startIndex, EndIndex = endIndex };
        }

        public override bool Equals(object obj)
        {
            if (obj is Signal)
            {
                Signal other = (Signal)obj;
                // Both indexes must match. A null EndIndex equals only another null EndIndex.
                return this.StartIndex.Equals(other.StartIndex) && this.EndIndex.Equals(other.EndIndex);
            }

            // Any object that is not a Signal, null included, compares unequal.
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
