using System;
using System.Messaging;


namespace CalbeRio {
    /// <summary>
    /// Thin wrappers over the static MessageQueue lookups; each call queries the queuing service
    /// anew and returns a new array, so results reflect the state at call time.
    /// </summary>
    public class GetQInfo {
        private MessageQueue[] QueueList;

        /// <summary>
        /// sGUID must parse as a Guid, otherwise the Guid constructor throws before any queue
        /// lookup happens.
        /// </summary>
        public MessageQueue[] GetQueuesByGUID(string sGUID) {
            // Create queues from a queue category GUID.
            QueueList = MessageQueue.GetPublicQueuesByCategory(
                new Guid(sGUID));

            // QueueList keeps only the most recent category result, overwritten on every call.
            return QueueList;
        }

        public MessageQueue[] GetQueuesByLabel(string sLabel) {
            // Get all the public queues that have the exact given label
            MessageQueue[] queues=MessageQueue.GetPublicQueuesByLabel(
                        sLabel);

            return queues;
        }

        public MessageQueue[] GetPublicQByComputer (string sComputerName) {
            // Get all the public queues with in a specified computer
                MessageQueue[] queues=MessageQueue.GetPublicQueuesByMachine(
                sComputerName);
            return queues;
        }
        public MessageQueue[] GetAllPublicQueues() {
            // Get all public queues
            MessageQueue[] queues=MessageQueue.GetPublicQueues();
            return queues;
        }
        public MessageQueue[] GetPrivateQueues(string sMachineName)
        {
            // Get all the private queues on the specified computer.
            MessageQueue[] queues=MessageQueue.GetPrivateQueuesByMachine(
                        sMachineName);
            return queues;
        }

    }
}
