/*
 * Wraps an existing WCF binding and replaces its message encoder with a binary encoder that
 * compresses messages in the chosen format, which is GZip unless another format is passed.
 */
using System.ServiceModel.Channels;

namespace ralvaTra.Patient.Data
{
    public class CompressingBinding : CustomBinding
    {
        private readonly CompressionFormat _compressionFormat;

        public CompressingBinding(Binding binding, CompressionFormat format = CompressionFormat.GZip)
        : base(binding) {
            _compressionFormat = format;
        }

        public override BindingElementCollection CreateBindingElements()
        {
            // get default bindings
            var elements = base.CreateBindingElements();

            // find the encoding binding element
            var encodingElement = elements.Find<MessageEncodingBindingElement>();
            
            var compressingEncoder = new BinaryMessageEncodingBindingElement() { CompressionFormat = _compressionFormat };

            // replace the existing encoder with the compressing binary encoder
            int index = elements.IndexOf(encodingElement);
            // The compressing encoder goes back into the old encoder's position, so the order of
            // the other binding elements stays the same.
            elements.Remove(encodingElement);
            elements.Insert(index, compressingEncoder);

            return elements;
        }
    }
}
