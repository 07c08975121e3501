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
    /// ActiveObject interface.
    /// ActiveObject is used to create asynchronous commands, having the main thread or vice versa - the command is to be executed 
    /// from the other thread.
    /// </summary>
    public interface IActiveObject : IDisposable
    {
        /// <summary>
        /// Indicates that ActiveObject was disposed and isn't usable anymore
        /// </summary>
        bool IsDisposed { get; }

        /// <summary>
        /// Indicates that ActiveObject cannot be disposed until decoupled
        /// </summary>
        bool IsResident { get; }

        /// <summary>
        /// Perform ActiveObject's execution and/or asynchronous operation in the Main Thread
        /// </summary>
        /// <param name="control">An object of Control, that is any object of the main GUI thread</param>
        void Update(object control);

        /// <summary>
        /// Perform ActiveObject's execution in the ActiveObject specific thread, that is Resident Thread of the ActiveObject.
        /// </summary>
        /// <param name="control">Control, that is used to create an ActiveObject</param>
        void ResidentUpdate(object control);
    }

    /// <summary>
    /// Interface, that performs adding/removing of an ActiveObject 
    /// to the ActiveObject's managed list, where all plain ActiveObjects are stored.
    /// </summary>
    public interface IActiveObjectList
    {
        /// <summary>
        /// Adds a new ActiveObject without any Close Event handler
        /// </summary>
        /// <param name="obj">ActiveObject, in fact any object, that implements IActiveObject interface</param>
        void Add(IActiveObject obj);

        /// <summary>
        /// Adds a new ActiveObject with any Close Event handler.
        /// </summary>
        /// <param name="obj">ActiveObject, in fact any object, that implements IActiveObject interface</param>
        /// <param name="onResult">Close Event handler</param>
        void Add(IActiveObject obj, DOnAOResult onResult);

        /// <summary>
        /// Closes a given ActiveObject. If there is a Close Event handler attached, the method is invoked.
        /// </summary>
        /// <param name="obj">ActiveObject, that is being closed.</param>
        void Close(IActiveObject obj);
    }

    /// <summary>
    /// Interface, that performs pushing/popping of an ActiveObject 
    /// to the ActiveObject's managed stack, where all stacked ActiveObjects are stored.
    /// </summary>
    public interface IActiveObjectStack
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
        /// Closes a given ActiveObject, as Object pops out from the Stack, and if there is a Result Event
        /// handler, corresponding Return Event is broadcasted.
        /// </summary>
        /// <param name="obj">ActiveObject, that is being popped out.</param>
        /// <param name="bCompleted">If true, Close Event handler, bCompleted flag is set to true, and vice versa</param>
        /// <param name="result">Result Object to return while broadcasting Return Event</param>
        void Close(IActiveObject obj, bool bCompleted, object result);

        /// <summary>
        /// Closes all stacked ActiveObjects, until specified in a given ActiveObject parameter is reached.
        /// </summary>
        /// <param name="obj">ActiveObject, that is being opened but not yet closed, and there is also at least
        /// one another ActiveObject has been sent to stack after this one.</param>
        /// <param name="bCompleted">If true, every closed ActiveObject will have a bCompleted flag set to true and
        /// appropriate Close Event is executed. If false, every ACtiveObject will have a bCompleted flag set to false</param>
        void CloseAll(IActiveObject obj, bool bCompleted);

        /// <summary>
        /// Closes all stacked ActiveObjects, until specified in a given ActiveObject parameter is reached.
        /// </summary>
        /// <param name="obj">ActiveObject, that is being opened but not yet closed, and there is also at least
        /// one another ActiveObject has been sent to stack after this one.</param>
        /// <param name="bCompleted">If true, every closed ActiveObject will have a bCompleted flag set to true and
        /// appropriate Close Event is executed. If false, every ACtiveObject will have a bCompleted flag set to false</param>
        /// <param name="result">Result Object to return while broadcasting closing Return Event</param>
        void CloseAll(IActiveObject obj, bool bCompleted, object result);
    }

}
