/*
 * WCF client hook. The behavior, which configuration can name through the extension element, adds
 * MessageInspector to a client endpoint. The inspector logs any reply whose version is neither
 * MessageVersion.Soap11 nor MessageVersion.Soap12.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

using ObtaVio.Logging;

namespace ObtaVio {

	public class MessageInspectBehavior : IEndpointBehavior {
		#region Methods

		public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) {
		}

		public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) {
			clientRuntime.MessageInspectors.Add(new MessageInspector());
		}

		/// <summary>
		/// Only the client side is wired. Service dispatch, binding parameters and validation are
		/// left unchanged.
		/// </summary>
		public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher) {
		}

		public void Validate(ServiceEndpoint endpoint) {
		}

		#endregion Methods
	}

	public class InspectBehavior_ExtensionElement : BehaviorExtensionElement {
		#region Properties

		public override Type BehaviorType {
			get { return typeof(MessageInspectBehavior); }
		}

		#endregion Properties

		#region Methods

		protected override object CreateBehavior() {
			return new MessageInspectBehavior();
		}

		#endregion Methods
	}

	public class MessageInspector : IClientMessageInspector {
		#region Methods

		public void AfterReceiveReply(ref System.ServiceModel.Channels.Message reply, object correlationState) {
			if (!((reply.Version == MessageVersion.Soap11) || (reply.Version == MessageVersion.Soap12))) {
				Logger.WriteLine("Unexpected message type: {0}\n{1}", reply.Version, reply.ToString());
			}
		}

		/// <summary>
		/// The request is returned as correlation state, which WCF hands back to AfterReceiveReply,
		/// where it goes unused. The outgoing message itself is not altered.
		/// </summary>
		public object BeforeSendRequest(ref System.ServiceModel.Channels.Message request, IClientChannel channel) {
			return request;
		}

		#endregion Methods
	}
}
