using System;
using System.IO;
using Zaltelio.Core.IO;

namespace Zaltelio.Geographic.Projections
{
    /// <summary>
    /// Reads back a projection that <see cref="Projection.Write"/> wrote.
    /// </summary>
    public class ProjectionFactory
    {
        public static readonly ProjectionFactory Instance = new ProjectionFactory();

        private ProjectionFactory()
        {
        }

        public Projection CreateFromStream(ExtendedBinaryReader aReader)
        {
            string typeName = aReader.ReadString();

            switch (typeName)
            {
                case LambertConicConformal2.TypeName:
                    return new LambertConicConformal2(aReader);
                default:
                    throw new NotSupportedException("Projection not supported: " + typeName);
            }
        }

        /// <summary>
        /// Reads the projection at the start of a file (such as a map's MapInfo.dat).
        /// </summary>
        public Projection CreateFromFile(string aFilename)
        {
            using (FileStream stream = new FileStream(aFilename, FileMode.Open, FileAccess.Read))
            {
                return CreateFromStream(new ExtendedBinaryReader(stream));
            }
        }
    }
}
