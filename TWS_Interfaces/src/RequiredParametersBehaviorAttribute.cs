/*
 * WCF contract behaviour that adds null-argument checking to a service. Placed as an attribute on
 * a contract interface or class, it attaches a CRequiredParametersInspector to every dispatch
 * operation. That inspector throws a FaultException naming the operation and the 1-based position
 * of the first null input. The client, binding and validation hooks do nothing.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace TWS_Interfaces
{
    /// <summary>
    /// Contract behaviour: on the service side every operation of the contract gets a parameter
    /// inspector that refuses a call with a null argument before the operation body runs.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class, AllowMultiple = false)]
    public class RequiredParametersBehaviorAttribute : Attribute, IContractBehavior
    {
        #region <IContractBehavior...>
        public void AddBindingParameters(ContractDescription contractDescription, ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ContractDescription contractDescription, ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
        }

        public void ApplyDispatchBehavior(ContractDescription contractDescription, ServiceEndpoint endpoint, DispatchRuntime dispatchRuntime)
        {
            // Only dispatch operations get the inspector, so a client proxy of the same contract
            // still sends null arguments and the service refuses them.
            foreach (DispatchOperation operation in dispatchRuntime.Operations)
            {
                operation.ParameterInspectors.Add(new CRequiredParametersInspector());
            }
        }

        public void Validate(ContractDescription contractDescription, ServiceEndpoint endpoint)
        {
        }
        #endregion
    }

    /// <summary>
    /// Faults a call whose arguments hold a null.
    /// </summary>
    public class CRequiredParametersInspector : IParameterInspector
    {
        #region <IParameterInspector...>
        /// <summary>
        /// Example: operation Find called with ("a", null, null) faults with "Find: parameter 2 is
        /// required". The loop stops at the first null, and a null inputs array passes.
        /// </summary>
        public object BeforeCall(string operationName, object[] inputs)
        {
            if (inputs != null)
            {
                for (int i = 0; i < inputs.Length; i++)
                {
                    if (inputs[i] == null)
                    {
                        throw new FaultException(string.Format("{0}: parameter {1} is required", operationName, i + 1));
                    }
                }
            }
            // The value returned here is the correlation state WCF hands to AfterCall, which needs
            // none because it does nothing.
            return null;
        }

        public void AfterCall(string operationName, object[] outputs, object returnValue, object correlationState)
        {
        }
        #endregion
    }
}
