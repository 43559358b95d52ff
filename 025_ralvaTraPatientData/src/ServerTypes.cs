namespace ralvaTra.Patient.Data
{
    using System;

	/// <summary>
	/// Defines fixed server types.
	/// </summary>
    public class ServerTypes
    {
		/// <summary>
		/// Fixed id of SignumServerAgent.
		/// </summary>
        public static readonly Guid Local = new Guid("850E60B2-9B43-4CCF-8C5F-A9D2EE511E08");
        /// <summary>
        /// These ids are fixed, so changing one breaks the match with data stored earlier.
        /// </summary>
        public static readonly Guid Main = new Guid("35B9B030-2DB6-4A23-8D30-9B93770D080F");
        public static readonly Guid ThirdParty = new Guid("370f6b32-6cec-4697-8e42-0bd32f8c80f4");
    }
}
