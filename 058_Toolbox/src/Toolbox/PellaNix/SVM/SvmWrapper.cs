/*
 * Predict copies the managed model into a 176-byte native block and the nodes into a native array.
 * It runs one native prediction, then frees both copies before returning, so every call pays the
 * full conversion cost.
 */
using System;

namespace Toolbox.PellaNix.SVM
{
    public partial class SvmWrapper
    {
        /* side-effect: unmanaged model freed! */
        public static unsafe double Predict(SvmModel model, SvmNode[] nodes)
        {
            // Convert model to unmanaged and make the nodes too
            svm_model* unmanagedModel = (svm_model*)Module1.@new(176ul);
            _ModelToUnmanaged(model, unmanagedModel);
            svm_node* unmanagedNodes = _NodeArrayToUnmanaged(nodes);
            double retVal = Module1.svm_predict(unmanagedModel, unmanagedNodes);
            _freeModel(unmanagedModel);
            Module1.delete((void*)unmanagedModel, 176ul);
            Module1.DeleteArray((void*)unmanagedNodes);

            return retVal;
        }
    }
}
