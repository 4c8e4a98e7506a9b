/*
 * One piece of a compiled .shtm page: literal Content or a typed tag, with Param and the Items
 * indexes of its Else and End; -1 means none.
 */
namespace ElroZa
{
    public class CompiledItem
    {
        public enum ItemType
        {
            Plain, When, WhenAny, Else, End, LogonCheck, InsertRoomRadioOps, ReceiveMessages,
            GetClientArray, GetRoomArray, GetCurrentRoomName, Unknown
        }

        public ItemType Type = ItemType.Plain;
        public string Content = null;
        public int Param = -1;
        public int PointerElse = -1;
        public int PointerEnd = -1;
    }
}
