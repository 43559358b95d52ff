/*
 * Holds one composite's parent, child and grandchild position indexes, along with its caret-joined
 * description, the id of its deepest composite and its component type id.
 */
namespace ralvaTra.Patient.Data.HL7
{
    /// <summary>
    /// Store the data for the composite indexes
    /// </summary>
    public class CompositeContainer: CompositeStruct
    {
        private string _compositeDesc;

        public string CompositeDesc
        {
            get
            {
                return _compositeDesc;
            }
            set
            {
                // Once text exists, assigning appends instead of replacing: setting "A" then "B"
                // stores "A^B". The empty string set in the constructor makes the first assignment
                // store its value as is.
                if (_compositeDesc.Length > 0)
                {
                    _compositeDesc = _compositeDesc + "^" + value;
                }
                else
                {
                    _compositeDesc = value;
                }
            }
        }
        public int ComponentTypeId { get; set; }
        public int LastCompositeId { get; set; }

        public CompositeContainer()
        {
            ComponentTypeId = 0;
            LastCompositeId = 0;
            _compositeDesc = "";
        }
    }
}
