using System;

namespace Zaltelio.Data.Address.Database
{
    /// <summary>
    /// A string with its id and the number of times it was met. One line of text holds it:
    /// id, count and text separated by tabs.
    /// </summary>
    public class UniqueStringItem : IComparable<UniqueStringItem>
    {
        const char Separator = '\t';

        public readonly uint Id;
        public readonly string Text;
        public int Count = 1;

        public UniqueStringItem(uint aId, string aText)
        {
            Id = aId;
            Text = aText;
        }

        public static UniqueStringItem Parse(string aLine)
        {
            string[] lParts = aLine.Split(new char[] { Separator }, 3);

            UniqueStringItem lItem = new UniqueStringItem(uint.Parse(lParts[0]), lParts[2]);
            lItem.Count = int.Parse(lParts[1]);

            return lItem;
        }

        public int CompareTo(UniqueStringItem aOther)
        {
            return Text.CompareTo(aOther.Text);
        }

        public override string ToString()
        {
            return String.Format("{0}{1}{2}{1}{3}", Id, Separator, Count, Text);
        }
    }
}
