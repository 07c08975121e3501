using System;
using System.Collections.Generic;
using System.Linq;

namespace Libs.Util.Threading.ActiveObjects
{
    /// <summary>
    /// Delegate, that is called when an ActiveObject is closed with a result
    /// </summary>
    /// <param name="result">Result object</param>
    /// <param name="res">Success</param>
    public delegate void DOnAOResultObjEx(object result, DOnAOResultBool res);

    /// <summary>
    /// Delegate, that is called when an ActiveObject is closed without any result
    /// </summary>
    public delegate void DOnAOResultVoid();

    /// <summary>
    /// Interface, that performs pushing/popping of an ActiveObject 
    /// to the ActiveObject's managed stack, where all stacked ActiveObjects are stored.
    /// </summary>
    public partial interface IActiveObjectStack
    {
        /// <summary>
        /// Pushes a given ActiveObject with Return/Close Event handler
        /// </summary>
        /// <param name="obj">ActiveObject, in fact any object that implements IActiveObject interface</param>
        /// <param name="onResult">Close Event handler</param>
        void Push(IActiveObject obj, DOnAOResult onResult);

        /// <summary>
        /// Closes a given ActiveObject, as Object pops out from the Stack, and if there is a Close Event
        /// handler, corresponding Close(Return) Event is broadcasted.
        /// </summary>
        /// <param name="obj">ActiveObject, that is being popped out.</param>
        /// <param name="bCompleted">If true, Close Event handler, bCompleted flag is set to true, and vice versa</param>
        void Close(IActiveObject obj, bool bCompleted);

        /// <summary>
        /// Closes all stacked ActiveObjects, until specified in a given ActiveObject parameter is reached.
        /// </summary>
        /// <param name="obj">ActiveObject, that is being opened but not yet closed, and there is also at least
        /// one another ActiveObject has been sent to stack after this one.</param>
        /// <param name="bCompleted">If true, every closed ActiveObject will have a bCompleted flag set to true and
        /// appropriate Close Event is executed. If false, every ACtiveObject will have a bCompleted flag set to false</param>
        void CloseAll(IActiveObject obj, bool bCompleted);
    }

}
