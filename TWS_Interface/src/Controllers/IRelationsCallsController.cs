/*
 * Contract for the relation calls controller: two observable contact lists for binding, methods
 * keyed by person guids or a relation-calls id, and an IRelationsCallsView whose Show and Hide
 * calls control the last transfers panel.
 */
using System.Collections.ObjectModel;
using Telvirex.TWS.GenericClass;
using TWS_Interface.Views;
using TWS_Models.Contact;

namespace TWS_Interface.Controllers
{
    /// <summary>
    /// Relation calls (usual transfer targets of a caller) and the last transfers panel.
    /// </summary>
    public interface IRelationsCallsController
    {
        ObservableCollection<CContactExt> ContactsRelationsCalls { get; set; }
        ObservableCollection<CContactExt> LastTransfert { get; set; }

        void SetView(IRelationsCallsView view);
        /// <summary>
        /// Takes one CGenericConnection, unlike the CGenericUser[] overloads of the contacts and
        /// search controllers.
        /// </summary>
        void SetCanTransfert(CGenericConnection connection);
        void SaveOrCreateRelationsCalls(string personGuid, string personRelationGuid);
        void LoadRelationCalls(string relationCallsId, bool isActivate = false);
        void UpdateContactInRelationCalls(CContactExt cmcPo);
        void InitDataRelationCalls();
    }
}
