/*
 * Defines the start/stop service contract, exposing lifecycle state, status text, description,
 * host name and a state-change event, plus remark and upload-activity callbacks.
 */
using System;
using System.ComponentModel;
namespace NewProtector.Services
{
    /// <summary>
    /// Values run 0 to 3, and CurrentState reports the two Pending states while a service moves
    /// between Stopped and Running.
    /// </summary>
    public enum CurrentStateEnum : int
    {
        Stopped = 0,
        Running = 1,
        StopPending = 2,
        StartPending = 3
    }
    public delegate void TaskStateChangedHandler(IService sender, String message);
    public delegate void RemarksHandler(IService sender, String message);
    public delegate void AutoSPANUploadActivityHandler(IService sender, String fileName, String message, bool success);

    public interface IService
    {
        object Tag { get; set; }
        String StatusMessage { get; }
        CurrentStateEnum CurrentState { get; }

        String Description { get; }
        String HostName { get; set; }

        event TaskStateChangedHandler TaskStateChanged;
        
        void Start();
        void Stop();
    }
}
