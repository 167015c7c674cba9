namespace RENBEMEX.Match.Common.Interfaces
{    
    /// <summary>
    /// Data Processor for Import of file.
    /// </summary>
    public interface IFileDataProcessor
    {
        /// <summary>
        /// This method extracts logic required to process the file format.
        /// </summary>
        MethodExecResult ProcessData(FileDetails fdp, CallBack ProcessCompleted);

        /// <summary>
        /// This method is being called in the save interface as not able to get the right connection string from the automatic process, if left as is.
        /// </summary>
        void InitializeDBConnectionParamters(MatchProducts pMatchProduct, string ConnectionString);
    }

    /// <summary>
    /// Takes no arguments. ProcessData invokes it once file processing completes.
    /// </summary>
    public delegate void CallBack();
    
    /// <summary>
    /// This inteface is used to create Auto upload window.
    /// </summary>
    public interface IAutoUpload
    {
        /// <summary>
        /// Method that need to be implemented to kick off a new process for file upload.
        /// </summary>
        void StartProcess();

        /// <summary>
        /// Stops the process started by StartProcess.
        /// </summary>
        void StopProcess();

        /// <summary>
        /// Returns the current status of the process.
        /// </summary>
        /// <returns></returns>
        string GetErrorString();
    }
}
