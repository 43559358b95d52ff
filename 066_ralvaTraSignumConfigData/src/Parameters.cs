/*
 * Fixed Guid keys for the major, minor and revision version, shared as static read-only fields.
 */
using System;

namespace ralvaTra.Signum.Config.Data
{
    public static class Parameters
    {
        public static readonly Guid MajorVersion = new Guid("63724B4C-BA2F-4CD5-B2D6-FB4C2F7DA530");
		public static readonly Guid MinorVersion = new Guid("2C16E3DD-C0D5-4746-92CB-DC7908373C16");
		public static readonly Guid RevisionVersion = new Guid("30402eb2-a8c2-4cae-8b4a-876a9078f137");
    }
}
