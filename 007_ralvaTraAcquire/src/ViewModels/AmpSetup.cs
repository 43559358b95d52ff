/*
 * Setups are equal when both Id and Name match; the hash XORs the hashes of the two fields, and a
 * null Name counts as zero.
 */
using System;

namespace ralvaTra.Acquire.ViewModels
{
    public class AmpSetup
    {
        public Guid Id { get; set; }

        public String Name { get; set; }

        public override bool Equals(object obj)
        {
            var a = obj as AmpSetup;
            if (a == null) return false;

            return a.Id == Id && a.Name == Name;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode() ^ (Name == null ? 0 : Name.GetHashCode());
        }
    }
}
