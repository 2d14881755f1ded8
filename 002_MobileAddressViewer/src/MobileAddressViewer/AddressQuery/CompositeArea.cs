/*
 * Holds ids for a greater area, a local area and a qualified area, where any negative value means
 * that level is not defined. The qualified id follows the local id whenever Local is set or a
 * constructor runs, and can then be changed on its own.
 */
namespace AddressQuery
{
    public class CompositeArea
    {
        private int iGreater = -1;
        public int Greater { get { return iGreater; } set { iGreater = value; } }

        private int iLocal = -1;
        public int Local { get { return iLocal; }

            set
            {
                // Setting Local also overwrites Qualified. A caller that wants a different
                // Qualified must set it after Local, not before.
                iLocal = value;
                iQualified = value;
            }
        }

        private int iQualified = -1;
        public int Qualified { get { return iQualified; } set { iQualified = value; } }

        public bool GreaterDefined { get { return iGreater >= 0; } }
        public bool LocalDefined { get { return iLocal >= 0; } }
        public bool QualifiedDefined { get { return iQualified >= 0; } }

        /// <summary>
        /// Undefined ignores Qualified, so an area with only Qualified set still counts as
        /// undefined.
        /// </summary>
        public bool Undefined { get { return (iGreater < 0) && (iLocal < 0); } }
        //-----------------------------------------------------------------------------
        public CompositeArea(int aGreater, int aLocal)
        {
            iGreater = aGreater;
            iLocal = aLocal;
            iQualified = aLocal;
        }

        public CompositeArea(int aLocal)
        {
            iGreater = -1;
            iLocal = aLocal;
            iQualified = aLocal;
        }

        public CompositeArea()
        {
            iGreater = -1;
            iLocal = -1;
            iQualified = -1;
        }

    } // Class CompositeArea
} // Namespace AddressQuery
