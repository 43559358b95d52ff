namespace ralvaTra.Patient.Data.HL7
{
    public static class CompositeConst
    {
        /// <summary>
        /// Fixed composite id shared through a static readonly field.
        /// </summary>
        public static readonly int EmptyCompositeId = 100;

    }
    /// <summary>
    /// Class to store the indexes for parent, child and grandchild composite
    /// </summary>
    public class CompositeStruct
    {
        public int ParentIndex { get; set; }
        public int ChildIndex { get; set; }
        public int GrandChildIndex { get; set; }
        
        public CompositeStruct()
        {
            ParentIndex = 0;
            ChildIndex = 0;
            GrandChildIndex = 0;
        }
    }
}
