using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Web.Script.Serialization;
using AutoBidShared;

namespace AutoBidLauncher
{
    /// <summary>Talks to the AutoBid service over its local control pipe: one JSON line per request, one per reply.</summary>
    internal sealed class ServiceControlClient
    {
        public const string PipeName = "AutoBid.ServiceControl.v1";
        private const int ConnectTimeoutMilliseconds = 5000;
        private const int ResponseTimeoutMilliseconds = 120000;
        private const int MaximumResponseBytes = 16 * 1024 * 1024;

        public ServiceControlResponse GetStatus()
        {
            return Send(Request("GetStatus"));
        }

        public ServiceControlResponse Login(string phone, string passwordMd5)
        {
            Dictionary<string, object> request = Request("Login");
            request["phone"] = phone ?? "";
            request["passwordMd5"] = passwordMd5 ?? "";
            return Send(request);
        }

        public ServiceControlResponse Logout()
        {
            return Send(Request("Logout"));
        }

        public IList<ProjectQueueItem> GetProjects()
        {
            ServiceControlResponse response = Send(Request("GetProjects"));
            if (!response.success)
            {
                throw new InvalidOperationException(String.IsNullOrWhiteSpace(response.message)
                    ? "读取项目信息失败。"
                    : response.message);
            }
            return response.projects ?? new List<ProjectQueueItem>();
        }

        public ServiceControlResponse SetBrareliaCaPin(string pin)
        {
            Dictionary<string, object> request = Request("SetBrareliaCaPin");
            request["brareliaCaPin"] = pin ?? "";
            return Send(request);
        }

        public ServiceControlResponse SetNorravikCaPin(string pin)
        {
            Dictionary<string, object> request = Request("SetNorravikCaPin");
            request["norravikCaPin"] = pin ?? "";
            return Send(request);
        }

        public ServiceControlResponse SetValtatoCaPin(string pin)
        {
            Dictionary<string, object> request = Request("SetValtatoCaPin");
            request["valtatoCaPin"] = pin ?? "";
            return Send(request);
        }

        public ServiceControlResponse SaveRegionalCaSettings(
            string sourceType,
            bool enabled,
            string brareliaSigningPin,
            string norravikPin,
            string valtatoLoginPin,
            string valtatoSigningPin,
            string selsarixPin)
        {
            Dictionary<string, object> request = Request("SaveRegionalCaSettings");
            request["sourceType"] = sourceType ?? "";
            request["regionEnabled"] = enabled;
            request["brareliaSigningCaPin"] = brareliaSigningPin ?? "";
            request["norravikCaPin"] = norravikPin ?? "";
            request["valtatoLoginCaPin"] = valtatoLoginPin ?? "";
            request["valtatoSigningCaPin"] = valtatoSigningPin ?? "";
            request["selsarixCaPin"] = selsarixPin ?? "";
            return Send(request);
        }

        public ServiceControlResponse SetTaskSchedule(int submitHours, int clarificationDays, string signInTime)
        {
            Dictionary<string, object> request = Request("SetTaskSchedule");
            request["submitHours"] = submitHours;
            request["clarificationDays"] = clarificationDays;
            request["signInTime"] = signInTime ?? "";
            return Send(request);
        }

        public ServiceControlResponse SaveSoftLock(string softLockCode, string softLockCompanyName,
            string softLockValidFrom, string softLockValidUntil)
        {
            Dictionary<string, object> request = Request("SaveSoftLock");
            request["softLockCode"] = softLockCode ?? "";
            request["softLockCompanyName"] = softLockCompanyName ?? "";
            request["softLockValidFrom"] = softLockValidFrom ?? "";
            request["softLockValidUntil"] = softLockValidUntil ?? "";
            return Send(request);
        }

        private static Dictionary<string, object> Request(string command)
        {
            Dictionary<string, object> request = new Dictionary<string, object>();
            request["command"] = command;
            return request;
        }

        private static ServiceControlResponse Send(Dictionary<string, object> request)
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            serializer.MaxJsonLength = MaximumResponseBytes;
            byte[] data = Encoding.UTF8.GetBytes(serializer.Serialize(request) + "\n");
            using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut))
            {
                try
                {
                    pipe.Connect(ConnectTimeoutMilliseconds);
                }
                catch (TimeoutException exception)
                {
                    throw new InvalidOperationException("无法连接 AutoBid 服务，请确认服务已启动。", exception);
                }
                catch (IOException exception)
                {
                    throw new InvalidOperationException("无法连接 AutoBid 服务，请确认服务已启动。", exception);
                }

                pipe.Write(data, 0, data.Length);
                pipe.Flush();
                string line = ReadResponseLine(pipe);
                ServiceControlResponse response = serializer.Deserialize<ServiceControlResponse>(line);
                if (response == null)
                {
                    throw new InvalidDataException("AutoBid 服务返回了无效响应。");
                }
                return response;
            }
        }

        private static string ReadResponseLine(Stream pipe)
        {
            byte[] buffer = new byte[4096];
            using (MemoryStream stored = new MemoryStream())
            {
                while (true)
                {
                    IAsyncResult operation = pipe.BeginRead(buffer, 0, buffer.Length, null, null);
                    if (!operation.AsyncWaitHandle.WaitOne(ResponseTimeoutMilliseconds))
                    {
                        pipe.Close();
                        throw new TimeoutException("等待 AutoBid 服务响应超时。");
                    }
                    int read = pipe.EndRead(operation);
                    if (read <= 0)
                    {
                        break;
                    }
                    int newline = Array.IndexOf(buffer, (byte)'\n', 0, read);
                    stored.Write(buffer, 0, newline < 0 ? read : newline);
                    if (stored.Length > MaximumResponseBytes)
                    {
                        throw new InvalidDataException("AutoBid 服务响应过大。");
                    }
                    if (newline >= 0)
                    {
                        break;
                    }
                }
                if (stored.Length == 0)
                {
                    throw new InvalidDataException("AutoBid 服务没有返回响应。");
                }
                return Encoding.UTF8.GetString(stored.ToArray()).TrimEnd('\r');
            }
        }
    }
}
