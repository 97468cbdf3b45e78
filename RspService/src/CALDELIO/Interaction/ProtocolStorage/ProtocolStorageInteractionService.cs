/*
 * Sends study protocols to an external protocol storage SOAP service and checks that the service
 * can be reached. Each public method builds its own rspSoapClient through Connect, makes one
 * remote call, and hands the client to Close in a finally block. Connect points the client at the
 * caller's endpoint, applies the NTLM HTTP binding from GetHttpBinding and sets Windows
 * credentials. No client or other state is kept between calls. Exceptions from Connect or the
 * remote call reach the caller unchanged.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using WE.Services.IProtocolStorageInteraction;
using RspService;
using System.Security.Principal;

namespace CALDELIO.Interaction.ProtocolStorage
{
    public class ProtocolStorageInteractionService : IProtocolStorageInteractionService
    {
        #region Приватные методы

        /// <summary>
        /// Тип проведения занятия - сведения о котором хранятся в хранилище протоколов
        /// </summary>
        private enum ProtocolStudyType
        {
            /// <summary>
            /// The member names, not these descriptions, are what SendProtocolAsync sends through
            /// Enum.GetName, so renaming a member changes the value the storage receives.
            /// </summary>
            [Description("Не установлен")]
            NotSet = 0,

            [Description("Специальной подготовки")]
            SpecStudy = 1,

            [Description("Дистанционной части курсов повышения квалификации")]
            DistStudy = 2,

            [Description("Аттестации")]
            AttestStudy = 3,

            [Description("Дистанционное обучение для вновь принятого диспетчера (информатора)")]
            DistNewStudy = 4,

            [Description("Проверка знаний")]
            KnowledgeTestStudy = 5,

            [Description("Предаттестационная подготовка")]
            KnowledgeTestBeforeAttestStudy = 6,

            [Description("Очная часть курсов повышения квалификации")]
            OnDutyStudy = 7
        }

        /// <summary>
        /// All size limits and reader quotas are set to int.MaxValue so that large protocol file
        /// payloads are not rejected. Sending may take up to 15 minutes and receiving up to 2
        /// hours.
        /// </summary>
        private BasicHttpBinding GetHttpBinding()
        {
            var maxValue = int.MaxValue;
            int timeout = 15;
            var httpBinding = new BasicHttpBinding()
            {
                MaxBufferSize = maxValue,
                MaxReceivedMessageSize = maxValue,
                MaxBufferPoolSize = maxValue,
                SendTimeout = new TimeSpan(0, timeout, 0),
                ReceiveTimeout = TimeSpan.FromHours(2)
            };

            // Credentials travel at the HTTP transport level through NTLM, so a plain http
            // endpoint is accepted.
            httpBinding.Security.Mode = BasicHttpSecurityMode.TransportCredentialOnly;
            httpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Ntlm;

            httpBinding.ReaderQuotas.MaxDepth = 128;
            httpBinding.ReaderQuotas.MaxStringContentLength = maxValue;
            httpBinding.ReaderQuotas.MaxArrayLength = maxValue;
            httpBinding.ReaderQuotas.MaxBytesPerRead = maxValue;
            httpBinding.ReaderQuotas.MaxNameTableCharCount = maxValue;

            return httpBinding;
        }

        /// <summary>
        /// Replaces the endpoint address and binding from the generated configuration with the
        /// given endpoint and GetHttpBinding. An empty or null endpoint throws a plain Exception
        /// before any client is created.
        /// </summary>
        private rspSoapClient Connect(string endpoint, string userName = null, string password = null)
        {
            if (string.IsNullOrEmpty(endpoint))
            {
                throw new Exception("Не задана cтрока подключения к службе внешнего хранилища протоколов");
            }

            try
            {
                var rspClient = new rspSoapClient(rspSoapClient.EndpointConfiguration.rspSoap);

                rspClient.Endpoint.Address = new EndpointAddress(endpoint);
                rspClient.Endpoint.Binding = GetHttpBinding();

                //Установка параметров аутентификации
                rspClient.ClientCredentials.Windows.AllowedImpersonationLevel = TokenImpersonationLevel.Impersonation;
                // Explicit credentials are used only when both the user name and the password are
                // non-empty. Otherwise the process's default network credentials are sent.
                if (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password))
                {
                    rspClient.ClientCredentials.Windows.ClientCredential = new NetworkCredential(userName, password);
                }
                else
                {
                    rspClient.ClientCredentials.Windows.ClientCredential = CredentialCache.DefaultNetworkCredentials;
                }

                return rspClient;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// A null client means Connect threw, so there is nothing to release.
        /// </summary>
        private void Close(rspSoapClient rspClient)
        {
            if (rspClient == null)
            {
                return;
            }

            // A faulted channel cannot be closed gracefully, so it is aborted instead.
            if (rspClient.State == CommunicationState.Faulted)
            {
                rspClient.Abort();
                return;
            }

            try
            {
                // A graceful Close can still fail on the network or time out. Both cases fall back
                // to Abort so the channel is released, and any other exception propagates.
                rspClient.Close();
            }
            catch (CommunicationException)
            {
                rspClient.Abort();
            }
            catch (TimeoutException)
            {
                rspClient.Abort();
            }
        }

        #endregion

        #region IProtocolStorageInteractionService

        /// <summary>
        /// The client is released in finally even when the remote call throws. If Connect fails,
        /// service stays null and Close does nothing.
        /// </summary>
        public async Task SendProtocolAsync(IProtocol protocol, IProtocolStorageConnection connection)
        {
            rspSoapClient service = null;

            try
            {
                service = Connect(connection.Endpoint, connection.UserName, connection.Password);

                //Дата проведения занятия
                var protocolStudyDate = protocol.ControlDate.ToLocalTime().ToString();

                //Дата рассмотрения протокола
                var specStudyControlDate = protocol.SpecStudyControlDate != null
                    ? protocol.SpecStudyControlDate.GetValueOrDefault().ToLocalTime().ToShortDateString()
                    : null;

                // The header carries only the user name and leaves UserPassword unset. A missing
                // Mark is sent as 0, and the linked Guid is always Guid.Empty. The study date is
                // local time formatted with the current culture's full ToString, while the review
                // date is a short date or null. An RspControlType with no matching enum member
                // yields a null name.
                await service.AddProtocolAutoExamWithFileAndDCStringDateAndMarkTypeAndLenAsync(new SoapAuthTransportSystemServices()
                {
                    UserName = connection.UserName
                },
                protocol.CourseName,
                protocol.Id,
                protocol.Fio,
                protocolStudyDate,
                Enum.GetName(typeof(ProtocolStudyType), protocol.RspControlType),
                protocol.Mark.GetValueOrDefault(),
                Guid.Empty,
                protocol.FileData,
                protocol.FilialName,
                protocol.EvaluationSystem,
                protocol.ControlDuration,
                specStudyControlDate);
            }
            catch
            {
                throw;
            }
            finally
            {
                Close(service);
            }
        }

        #endregion

        #region IProtocolStorageInteractionService

        /// <summary>
        /// Success is signalled only by the absence of an exception from AccessMethodTestAsync. The
        /// method returns no value.
        /// </summary>
        public async Task TestProtocolStorageConnectionAsync(IProtocolStorageConnection connection)
        {
            rspSoapClient service = null;

            try
            {
                service = Connect(connection.Endpoint, connection.UserName, connection.Password);
                await service.AccessMethodTestAsync();
            }
            catch
            {
                throw;
            }
            finally
            {
                Close(service);
            }
        }

        #endregion
    }
}
