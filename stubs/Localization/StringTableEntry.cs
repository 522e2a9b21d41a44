// Stand-in for UnityEngine.Localization.Tables.StringTableEntry: a plain stand-in, not Unity's code.
namespace UnityEngine.Localization.Tables
{
    public class StringTableEntry
    {
        private readonly StringTable table;

        internal StringTableEntry(StringTable table, long keyId, string value)
        {
            this.table = table;
            KeyId = keyId;
            Value = value;
        }

        public long KeyId { get; }
        public string Key => table.SharedData?.GetKey(KeyId);
        public string Value { get; set; }
        /// <summary>
        /// This is a plain flag here, while in Unity IsSmart sets or clears SmartFormatTag
        /// metadata.
        /// </summary>
        public bool IsSmart { get; set; }
    }
}
