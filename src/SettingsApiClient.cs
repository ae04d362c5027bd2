/*
 * Client for org-unit settings calls on one remote service, using ApiClientBase for requests and
 * transport. Both read calls return the base GetAsync task unchanged, so their failures reach
 * callers as the base raises them. The upload posts the stream as application/octet-stream and
 * turns any failure except AbortException into ApiCallFailedException. No call takes a
 * cancellation token.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Gallabex.BaseDataTypes.Settings;
using Gallabex.Communication.Shared;

internal sealed class SettingsApiClient : ApiClientBase, ISettingsClient
{
    private static readonly string mServiceName = @"Authentication-Management-Service";
    private static readonly Logger mLogger = new Logger(StringTable.Resolve(1922800440));

    public SettingsApiClient(string baseAddress, Func<System.Net.Http.HttpMessageHandler> httpMessageHandlerFunc)
        : base(baseAddress, httpMessageHandlerFunc)
    {
    }

    public Task<OrgUnitSettingValue[]> GetOrgUnitSettings(string orgUnitID) 
    { 
        RequestBuilder request = new RequestBuilder(mServiceName, @"GetSettings");
        request.AddQueryParameter(@"orgUnitID", orgUnitID); 
        return GetAsync<OrgUnitSettingValue[]>(request, CancellationToken.None, mLogger); 
    }

    public Task<byte[]> DownloadSetting(string orgUnitID, SettingCode settingCode) 
    { 
        RequestBuilder request = new RequestBuilder(mServiceName, @"GetSettingValueBinary");
        request.AddQueryParameter(@"orgUnitID", orgUnitID); 
        request.AddQueryParameter(@"settingCode", settingCode); 
        return GetAsync<byte[]>(request, CancellationToken.None, mLogger); 
    }

    public async Task<string> UploadSetting(string orgUnitID, SettingCode settingCode, Stream data)
    {
        RequestBuilder request = new RequestBuilder(mServiceName, @"AuthMgmt_SetSettingsValueBinary");
        request.AddQueryParameter(@"orgUnitID", orgUnitID);
        request.AddQueryParameter(@"settingCode", settingCode);
        try
        {
            // Awaiting here, rather than returning the task, lets the catch blocks see failures;
            // ConfigureAwait(false) skips any captured context.
            return await PostStreamAsync<string>(request, data, @"application/octet-stream", CancellationToken.None, mLogger).ConfigureAwait(false);
        }
        catch (AbortException)
        {
            throw;
        }
        catch (Exception e)
        {
            // The resource name is logged with the original exception, which is not attached to
            // the new one.
            mLogger.Warning(e, StringTable.Resolve(1922799858), new object[] { request.GetResource() });
            throw new ApiCallFailedException();
        }
    }
}
