using System;
using System.Threading.Tasks;

using TORDALOR.CardPresent.Terminals;

using EquinoxL5300EMV.API.Models;

namespace EquinoxL5300EMV.API
{
    public partial class TerminalService
    {
        /// <summary>
        /// Attaches this instance's handlers to the terminal object's events; the replies to
        /// commands are attached per command by FPEHelper.
        /// </summary>
        private void EventsSubscribe()
        {
            _fpe.ReceivedTerminalConnectionStatusEvent += _fpe_ReceivedTerminalConnectionStatusEvent;
            _fpe.ReceivedExtendedVersionInformationEvent += _fpe_ReceivedExtendedVersionInformationEvent;
            _fpe.ReceivedSigCapDataEvent += _fpe_ReceivedSigCapDataEvent;
            _fpe.ReceivedErrorResponseEvent += _fpe_ReceivedErrorResponseEvent;
        }

        private void EventsUnsubscribe()
        {
            _fpe.ReceivedTerminalConnectionStatusEvent -= _fpe_ReceivedTerminalConnectionStatusEvent;
            _fpe.ReceivedExtendedVersionInformationEvent -= _fpe_ReceivedExtendedVersionInformationEvent;
            _fpe.ReceivedSigCapDataEvent -= _fpe_ReceivedSigCapDataEvent;
            _fpe.ReceivedErrorResponseEvent -= _fpe_ReceivedErrorResponseEvent;
        }

        /// <summary>
        /// Completes the terminal transaction with the gateway's answer: issuer scripts go to the
        /// card, the host's decision goes to the terminal (CompleteTerminalTransaction, with the
        /// card's second decision and the signature), and the final tags come back in the
        /// acknowledgment. A card that declines after the gateway approved rejects the
        /// transaction. A failure faults the task. Either way the terminal is then ready again.
        /// </summary>
        public Task<TransactionAcknowledgment> ProcessGatewayResponseAsync(IGatewayResponse response)
        {
            var completionSource = new TaskCompletionSource<TransactionAcknowledgment>();
            var acknowledgment = new ProcessedTransactionResponse();
            try
            {
                _logService.LogDebug("................... AFTER_TRAN started ................... ");
                _logService.LogDebug(LogHelper.PrepareGatewayResponseObject(response));
                SetStatus(TerminalStatusCode.InUse, DeviceMessages.CompletingTrans);

                // The card's first decision, as GetTransactionDataAsync received it.
                var emvPreTranStatus = StatusCodes.EMVStatus._Unknown;
                if (_all_PRETRANS_TerminalResponsesFlatList != null && _all_PRETRANS_TerminalResponsesFlatList.ContainsKey("Emv.Status"))
                {
                    emvPreTranStatus = FPEHelper.GetEmvStatusFromTerminalCode(_all_PRETRANS_TerminalResponsesFlatList["Emv.Status"]);
                }

                var transStatus = ProcessedTransactionStatus.Error;
                if (response.Status == TransactionStatus.Approved)
                {
                    transStatus = ProcessedTransactionStatus.Accepted;
                }
                else if (response.Status == TransactionStatus.Declined)
                {
                    transStatus = ProcessedTransactionStatus.Rejected;
                }

                if (transStatus != ProcessedTransactionStatus.Error)
                {
                    SetIssuerScript(ref response);
                }

                var postTranResponses = FPEHelper.FlattenTerminalResponse(CompleteTerminalTransaction(transStatus, emvPreTranStatus));
                if (transStatus == ProcessedTransactionStatus.Accepted && AnalyzePOSTTRANSTerminalReponse(postTranResponses) == StatusCodes.EMVStatus.TransactionDeclined)
                {
                    transStatus = ProcessedTransactionStatus.Rejected;
                    acknowledgment.RejectionCode = EmvRejectionCode.CardDeclined;
                    acknowledgment.RejectionMessage = DeviceMessages.CardDeclined;
                }
                else if (transStatus == ProcessedTransactionStatus.Rejected)
                {
                    acknowledgment.RejectionMessage = DeviceMessages.Declined;
                }
                acknowledgment.Status = transStatus;
                foreach (var tag in FPEHelper.PrepareTagsForGateway(postTranResponses))
                {
                    acknowledgment.TagData[tag.Key] = tag.Value;
                }

                TransactionState.Status = transStatus.ToString();
                TransactionState.RejectionCode = acknowledgment.RejectionCode.HasValue ? acknowledgment.RejectionCode.ToString() : "";
                TransactionState.RejectionMessage = acknowledgment.RejectionMessage;
                TransactionState.ErrorCode = "";
                _logService.LogDebug(LogHelper.PrepareTransactionAcknowledgmentObject(acknowledgment.TagData));

                SetStatus(TerminalStatusCode.TransactionComplete, transStatus == ProcessedTransactionStatus.Accepted ? DeviceMessages.Approved : DeviceMessages.Declined);
                // As the other terminal modules answer: a card that declines what the gateway
                // approved rejects it; otherwise the terminal has gone along with the gateway.
                completionSource.SetResult(acknowledgment.RejectionCode.HasValue
                    ? (TransactionAcknowledgment)TransactionAcknowledgment.CreateRejectionResponse(acknowledgment.RejectionCode.Value, acknowledgment.RejectionMessage, acknowledgment.TagData)
                    : TransactionAcknowledgment.CreateAcceptanceResponse(acknowledgment.TagData));
            }
            catch (Exception ex)
            {
                _logService.LogError(ex.ToString());
                _logService.LogError(CreateFPEHelperLog("AFTER_TRAN"));
                FPEHelper.LoadForm(ref _fpe, "frmError");
                SetStatus(TerminalStatusCode.Error, DeviceMessages.Error);
                completionSource.TrySetException(ex);
            }
            // As after a failed GetTransactionDataAsync, the next transaction may start.
            _terminalStatus.StatusCode = TerminalStatusCode.Ready;
            _logService.LogDebug("................... AFTER_TRAN completed ................... ");
            return completionSource.Task;
        }
    }
}
