using System.Collections.Generic;
using System.Windows.Controls;
using System.Collections;
using TWS_Logger;
using System.Windows;
using TWS_ContextPO;
using TWS_Interface.Views;
using TWS_Models.PhoneQueues;

namespace SOLRIREN
{
    /// <summary>
    /// Logique d'interaction pour listqueue.xaml
    /// </summary>
    public partial class listQueue : UserControl, IListQueueView
    {
        /// <summary>
        /// Holds the queue count from the last call to DisplayCallQueueList, or -1 until then.
        /// </summary>
        public static int NB_QUEUES = -1;

        public listQueue()
        {
            try
            {
                this.InitializeComponent();

                // The view must be registered before the queues are requested, so the controller
                // has a view to display them in.
                CContextPO.Controllers.ListQueueController.setView(this);
                CContextPO.Controllers.ListQueueController.GetCallQueueCollection();
            }
            catch 
            { }
        }

        /// <summary>
        /// Méthode permettant d'afficher l'arborescence des queues
        /// </summary>
        /// <param name="queueCollection"></param>
        public void DisplayCallQueueList(List<CPhoneQueueExt> queueCollection)
        {
            try
            {
                // On crée d'abord toutes les row de L'arborescence
                int nbQueues = queueCollection.Count;
                NB_QUEUES = nbQueues;
                int i;

                // Création d'une RowDefinition pour chaque Queue
                for (i = 0; i < nbQueues; i++)
                {
                    // Each queue gets an equal star-sized share of the grid height.
                    RowDefinition rd = new RowDefinition();
                    rd.Height = new GridLength(1, GridUnitType.Star);
                    // Rows are appended, not replaced, so a second call adds more rows after the
                    // first set.
                    this.GridQueue.RowDefinitions.Add(rd);
                }

                // Item i goes in row i, so rows must exist before children are placed.
                i = 0;
                // On crée ensuite les items et on les met dans la Row
                foreach (CPhoneQueueExt queue in queueCollection)
                {
                    CallQueue callQueue = new CallQueue(queue);

                    Grid.SetRow(callQueue, i);

                    this.GridQueue.Children.Add(callQueue);
                    i++;
                }
            }
            catch
            { }
        }
    }
}
