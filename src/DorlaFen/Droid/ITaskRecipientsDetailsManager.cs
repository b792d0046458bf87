/*
 * Declares a contract for managing task recipients, addressed both by list position and by email
 * address: listing, counting, adding, removing, deleting, selection checks, a search-criteria
 * getter, a view swap and an asynchronous team display.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DorraVio;

namespace DorlaFen.Droid
{
    interface ITaskRecipientsDetailsManager
    {


        List<TaskRecipientDetails> getTaskRecipientDetailsList();
        int getTaskRecipientCount();
        TaskRecipientDetails getTaskRecipient(int position);
        void addTaskRecipient(TaskRecipientDetails trd);
        void removeTaskRecipient(string emailAddress);
        void swapViews();
        string getRecipientsSearchCriteria();
        bool isRecipientSelected(string email);
        void clearSelectedIconFromList(string emailAddress);
        /// <summary>
        /// Overload of the email-based remove above, picked by argument type.
        /// </summary>
        void removeTaskRecipient(int position);
        void deleteTaskRecipient(int position);
        int getTaskRecipientPosition(string emailAddress);
        Task showTeams();
        

    }
}
