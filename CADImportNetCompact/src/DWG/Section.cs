/*
 * Holds one DWG section's number, size, address, packed and unpacked sizes, name and extra value
 * as plain settable properties, with a list of subsections.
 */
using System.Collections;

namespace DWG
{
    internal class Section
    {
        private int sectionNumber;
        private int sectionSize;
        private int sectionAddress;
        private int packSize;
        private int unpackSize;
        private string name;
        private int extra;

        /// <summary>
        /// Starts empty and is filled by callers; as an untyped ArrayList, its items must be cast
        /// when read.
        /// </summary>
        public ArrayList subsections;
        public Section()
        {
            subsections = new ArrayList();
        }

        public int SectionNumber { get { return sectionNumber; } set { sectionNumber = value; } }
        public int SectionSize { get { return sectionSize; } set { sectionSize = value; } }
        public int SectionAddress { get { return sectionAddress; } set { sectionAddress = value; } }
        public int PackSize { get { return packSize; } set { packSize = value; } }
        public int UnpackSize { get { return unpackSize; } set { unpackSize = value; } }
        public string Name { get { return name; } set { name = value; } }
        public int Extra { get { return extra; } set { extra = value; } }
    }
}
