/*
 * A named, numbered program with a dirno index. ToString gives "number - name", and equality
 * compares ProgramNumber alone, so the name and index are ignored.
 */
using System;
using System.Xml.Serialization;
using PAConfigData.Component;

namespace PAConfigModel.Models
{
    public class PaProgram : IEquatable<PaProgram>
    {
        public PaProgram()
        {
            
        }

        public PaProgram(string name, int number, int dirnoIndex)
        {
            Name = name;
            ProgramNumber = number;
            DirnoIndex = dirnoIndex;
        }

        public string Name { get; set; }
        public int ProgramNumber { get; set; }
        public int DirnoIndex { get; set; }

        public override string ToString()
        {
            return string.Format("{0} - {1}", ProgramNumber, Name);
        }

        public bool Equals(PaProgram other)
        {
            if (other == null) return false;

            return this.ProgramNumber == other.ProgramNumber;
        }

        public string GetProgramUsername()
        {
            // Joins "95", the index and the number padded to two digits. For example index 3 and
            // number 7 give "95307".
            return string.Format("95{0}{1:00}", DirnoIndex, ProgramNumber);
        }
    }
}
