/*
 * Supplies Refit implementations of three HTTP client interfaces, IAgentRefitClient,
 * IHostRefitClient and IReleaserRefitClient, as private classes nested in Generated. Every method
 * takes one path: it packs its arguments into an object array in declared order, asks the shared
 * IRequestBuilder for a request function keyed by method name and a static parameter-type array,
 * invokes that function with the class's HttpClient, and awaits the result cast to the declared
 * response type. Each class gets its HttpClient and IRequestBuilder through its constructor and
 * keeps no other instance state. How each call becomes an HTTP request is decided by Refit from
 * the interface method, not by code here.
 */
#nullable enable
namespace Refit.Implementation;

/// <summary>
/// These attributes keep Generated out of code coverage, out of debugger stepping and out of
/// IntelliSense listings. The same set, including the Preserve attribute declared in this
/// assembly's own namespace, is repeated on each nested client class.
/// </summary>
[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
[global::System.Diagnostics.DebuggerNonUserCode]
[global::CalleNix.InfraRefitInternalGenerated.Preserve]
[global::System.Reflection.Obfuscation(Exclude=true)]
[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
internal static class Generated
{
    /// <summary>
    /// A module initializer runs once when this module loads, before other code in it. The body is
    /// empty because the work is done by the DynamicDependency attribute beside it, which tells the
    /// IL trimmer to keep every member of Generated. That includes the private nested clients,
    /// which outside code cannot name and can only reach by reflection, so without this they could
    /// be trimmed away in a trimmed build.
    /// </summary>
    [global::System.Runtime.CompilerServices.ModuleInitializer]
    [global::System.Diagnostics.CodeAnalysis.DynamicDependency(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.All, typeof(global::Refit.Implementation.Generated))]
    public static void Initialize()
    {
    }

    /// <summary>
    /// Implements IAgentRefitClient with six operations, each written twice: once as a public
    /// method and once as an explicit interface implementation with the same body. Calls made
    /// through an IAgentRefitClient reference bind to the explicit versions. A change to how one
    /// operation is sent has to be made in both copies to keep them alike.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::CalleNix.InfraRefitInternalGenerated.Preserve]
    [global::System.Reflection.Obfuscation(Exclude=true)]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    private class CalleNixInfraExternalServicesAgentIAgentRefitClient
        : global::CalleNix.Infra.ExternalServices.Agent.IAgentRefitClient
    {
        /// <summary>
        /// Parameter-type arrays, one per method, passed with the method name so the request
        /// builder can pick the matching interface method even when names are shared by overloads.
        /// Each lists the interface method's parameter types in declared order. Because they are
        /// static readonly they are built once per class, not on every call. This one and
        /// ______typeParameters5 have the same contents and serve the public and explicit
        /// IsPrintServer respectively.
        /// </summary>
        static readonly global::System.Type[] ______typeParameters = new global::System.Type[] { typeof(global::System.Threading.CancellationToken) };
        /// <summary>
        /// RegisterUserStation: the input model first, then the token. ______typeParameters6
        /// repeats this for the explicit copy.
        /// </summary>
        static readonly global::System.Type[] ______typeParameters0 = new global::System.Type[] { typeof(global::CalleNix.Domain.Models.VirtualQueues.RegisterUserStationInput), typeof(global::System.Threading.CancellationToken) };
        static readonly global::System.Type[] ______typeParameters1 = new global::System.Type[] { typeof(global::System.Threading.CancellationToken) };
        static readonly global::System.Type[] ______typeParameters2 = new global::System.Type[] { typeof(global::System.Threading.CancellationToken) };
        /// <summary>
        /// Print: the input model, a Refit StreamPart carrying stream content, then the token. The
        /// arguments array in Print must list its values in this same order, because Refit pairs
        /// values with parameters by position.
        /// </summary>
        static readonly global::System.Type[] ______typeParameters3 = new global::System.Type[] { typeof(global::CalleNix.Domain.Models.VirtualQueues.VirtualQueuesPrintInput), typeof(global::Refit.StreamPart), typeof(global::System.Threading.CancellationToken) };
        /// <summary>
        /// AddMappedQueue: the input model and the token. ______typeParameters10 is the matching
        /// array for the explicit copy.
        /// </summary>
        static readonly global::System.Type[] ______typeParameters4 = new global::System.Type[] { typeof(global::CalleNix.Domain.Models.VirtualQueues.AddMappedQueueInput), typeof(global::System.Threading.CancellationToken) };
        static readonly global::System.Type[] ______typeParameters5 = new global::System.Type[] { typeof(global::System.Threading.CancellationToken) };
        /// <summary>
        /// From here on the arrays serve the explicit interface implementations in the same method
        /// order as above: 5 for IsPrintServer through 10 for AddMappedQueue.
        /// </summary>
        static readonly global::System.Type[] ______typeParameters6 = new global::System.Type[] { typeof(global::CalleNix.Domain.Models.VirtualQueues.RegisterUserStationInput), typeof(global::System.Threading.CancellationToken) };
        static readonly global::System.Type[] ______typeParameters7 = new global::System.Type[] { typeof(global::System.Threading.CancellationToken) };
        static readonly global::System.Type[] ______typeParameters8 = new global::System.Type[] { typeof(global::System.Threading.CancellationToken) };
        static readonly global::System.Type[] ______typeParameters9 = new global::System.Type[] { typeof(global::CalleNix.Domain.Models.VirtualQueues.VirtualQueuesPrintInput), typeof(global::Refit.StreamPart), typeof(global::System.Threading.CancellationToken) };
        static readonly global::System.Type[] ______typeParameters10 = new global::System.Type[] { typeof(global::CalleNix.Domain.Models.VirtualQueues.AddMappedQueueInput), typeof(global::System.Threading.CancellationToken) };

        /// <summary>
        /// Turns a method name plus parameter types into a function that builds and sends the HTTP
        /// request for that interface method. It is assigned once in the constructor and only read
        /// afterwards.
        /// </summary>
        readonly global::Refit.IRequestBuilder requestBuilder;

        /// <summary>
        /// The HttpClient every request from this instance goes through, so its base address and
        /// default headers apply to all six operations. Nothing in this class disposes it; its
        /// lifetime belongs to whoever created it.
        /// </summary>
        public global::System.Net.Http.HttpClient Client { get; }
        /// <summary>
        /// Stores both dependencies as given, with no null checks. A null requestBuilder fails with
        /// NullReferenceException on the first call of any method. What a null client does is left
        /// to the function the builder returns.
        /// </summary>
        public CalleNixInfraExternalServicesAgentIAgentRefitClient(global::System.Net.Http.HttpClient client, global::Refit.IRequestBuilder requestBuilder)
        {
            Client = client;
            this.requestBuilder = requestBuilder;
        }


        /// <summary>
        /// Sends the IsPrintServer request and returns Refit's response wrapper, whose content is
        /// deserialized to RemoteServer. The caller reads status, error and content from that
        /// wrapper.
        /// </summary>
        public async global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::CalleNix.Domain.Models.RemoteServer>> IsPrintServer(global::System.Threading.CancellationToken cToken)
        {
            // The token is the only argument. Refit recognizes a CancellationToken parameter and
            // uses it to cancel the send instead of writing it into the request.
            var ______arguments = new object[] { cToken };
            // The request function is looked up on every call. This class keeps no copy of it
            // between calls.
            var ______func = requestBuilder.BuildRestResultFuncForMethod("IsPrintServer", ______typeParameters);
            // The builder's function returns object, so the cast names the task type this method
            // declares; a different task type would throw InvalidCastException here.
            // ConfigureAwait(false) lets the continuation run without returning to the caller's
            // synchronization context.
            var ______result = await ((global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::CalleNix.Domain.Models.RemoteServer>>)______func(Client, ______arguments)).ConfigureAwait(false);
            return ______result;
        }

        /// <summary>
        /// Sends the RegisterUserStation request carrying a RegisterUserStationInput. The response
        /// content comes back as a plain string rather than a deserialized model, so any parsing is
        /// left to the caller.
        /// </summary>
        public async global::System.Threading.Tasks.Task<global::Refit.IApiResponse<string>> RegisterUserStation(global::CalleNix.Domain.Models.VirtualQueues.RegisterUserStationInput input, global::System.Threading.CancellationToken cToken)
        {
            // Input first and cToken second, matching ______typeParameters0. Reordering these
            // would hand each value to the wrong interface parameter.
            var ______arguments = new object[] { input, cToken };
            var ______func = requestBuilder.BuildRestResultFuncForMethod("RegisterUserStation", ______typeParameters0);
            var ______result = await ((global::System.Threading.Tasks.Task<global::Refit.IApiResponse<string>>)______func(Client, ______arguments)).ConfigureAwait(false);
            return ______result;
        }

        /// <summary>
        /// Returns the non-generic IApiResponse, which carries status, headers and any error but no
        /// deserialized body. Only the token is passed, so the request carries no data from this
        /// method.
        /// </summary>
        public async global::System.Threading.Tasks.Task<global::Refit.IApiResponse> UnregisterVirtualQueue(global::System.Threading.CancellationToken cToken)
        {
            var ______arguments = new object[] { cToken };
            var ______func = requestBuilder.BuildRestResultFuncForMethod("UnregisterVirtualQueue", ______typeParameters1);
            // The cast is to Task<IApiResponse> without a type argument, matching the interface
            // method that declares no response body type.
            var ______result = await ((global::System.Threading.Tasks.Task<global::Refit.IApiResponse>)______func(Client, ______arguments)).ConfigureAwait(false);
            return ______result;
        }

        /// <summary>
        /// Takes only the token and returns the response content as a string.
        /// </summary>
        public async global::System.Threading.Tasks.Task<global::Refit.IApiResponse<string>> GetVirtualQueueDriver(global::System.Threading.CancellationToken cToken)
        {
            var ______arguments = new object[] { cToken };
            var ______func = requestBuilder.BuildRestResultFuncForMethod("GetVirtualQueueDriver", ______typeParameters2);
            var ______result = await ((global::System.Threading.Tasks.Task<global::Refit.IApiResponse<string>>)______func(Client, ______arguments)).ConfigureAwait(false);
            return ______result;
        }

        /// <summary>
        /// Sends the print request with both a VirtualQueuesPrintInput and a StreamPart. How the
        /// two are combined in one request, such as separate multipart sections, is set by the
        /// interface method's attributes. The result is the non-generic IApiResponse, so only
        /// status, headers and error reach the caller.
        /// </summary>
        public async global::System.Threading.Tasks.Task<global::Refit.IApiResponse> Print(global::CalleNix.Domain.Models.VirtualQueues.VirtualQueuesPrintInput input, global::Refit.StreamPart streams, global::System.Threading.CancellationToken cToken)
        {
            // Three values in the order of ______typeParameters3: input, streams, cToken. A null
            // streams or input is packed as null and handled by the builder's function.
            var ______arguments = new object[] { input, streams, cToken };
            var ______func = requestBuilder.BuildRestResultFuncForMethod("Print", ______typeParameters3);
            var ______result = await ((global::System.Threading.Tasks.Task<global::Refit.IApiResponse>)______func(Client, ______arguments)).ConfigureAwait(false);
            return ______result;
        }

        /// <summary>
        /// Sends an AddMappedQueueInput and returns the response content as a string.
        /// </summary>
        public async global::System.Threading.Tasks.Task<global::Refit.IApiResponse<string>> AddMappedQueue(global::CalleNix.Domain.Models.VirtualQueues.AddMappedQueueInput input, global::System.Threading.CancellationToken cToken)
        {
            var ______arguments = new object[] { input, cToken };
            var ______func = requestBuilder.BuildRestResultFuncForMethod("AddMappedQueue", ______typeParameters4);
            var ______result = await ((global::System.Threading.Tasks.Task<global::Refit.IApiResponse<string>>)______func(Client, ______arguments)).ConfigureAwait(false);
            return ______result;
        }

        /// <summary>
        /// Explicit implementation of IsPrintServer, the one that calls through IAgentRefitClient
        /// reach. Its body matches the public IsPrintServer above, except that it passes
        /// ______typeParameters5, whose contents are the same.
        /// </summary>
        async global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::CalleNix.Domain.Models.RemoteServer>> global::CalleNix.Infra.ExternalServices.Agent.IAgentRefitClient.IsPrintServer(global::System.Threading.CancellationToken cToken)
        {
            var ______arguments = new object[] { cToken };
            var ______func = requestBuilder.BuildRestResultFuncForMethod("IsPrintServer", ______typeParameters5);
            var ______result = await ((global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::CalleNix.Domain.Models.RemoteServer>>)______func(Client, ______arguments)).ConfigureAwait(false);
            return ______result;
        }

        /// <summary>
        /// Explicit RegisterUserStation. Same argument order and response type as the public
        /// method, using ______typeParameters6.
        /// </summary>
        async global::System.Threading.Tasks.Task<global::Refit.IApiResponse<string>> global::CalleNix.Infra.ExternalServices.Agent.IAgentRefitClient.RegisterUserStation(global::CalleNix.Domain.Models.VirtualQueues.RegisterUserStationInput input, global::System.Threading.CancellationToken cToken)
        {
            var ______arguments = new object[] { input, cToken };
            var ______func = requestBuilder.BuildRestResultFuncForMethod("RegisterUserStation", ______typeParameters6);
            var ______result = await ((global::System.Threading.Tasks.Task<global::Refit.IApiResponse<string>>)______func(Client, ______arguments)).ConfigureAwait(false);
            return ______result;
        }

        /// <summary>
        /// Explicit UnregisterVirtualQueue. Returns the bodiless IApiResponse, the same as the
        /// public version.
        /// </summary>
        async global::System.Threading.Tasks.Task<global::Refit.IApiResponse> global::CalleNix.Infra.ExternalServices.Agent.IAgentRefitClient.UnregisterVirtualQueue(global::System.Threading.CancellationToken cToken)
        {
            var ______arguments = new object[] { cToken };
            var ______func = requestBuilder.BuildRestResultFuncForMethod("UnregisterVirtualQueue", ______typeParameters7);
            var ______result = await ((global::System.Threading.Tasks.Task<global::Refit.IApiResponse>)______func(Client, ______arguments)).ConfigureAwait(false);
            return ______result;
        }

        /// <summary>
        /// Explicit GetVirtualQueueDriver. The content is returned as a string.
        /// </summary>
        async global::System.Threading.Tasks.Task<global::Refit.IApiResponse<string>> global::CalleNix.Infra.ExternalServices.Agent.IAgentRefitClient.GetVirtualQueueDriver(global::System.Threading.CancellationToken cToken)
        {
            var ______arguments = new object[] { cToken };
            var ______func = requestBuilder.BuildRestResultFuncForMethod("GetVirtualQueueDriver", ______typeParameters8);
            var ______result = await ((global::System.Threading.Tasks.Task<global::Refit.IApiResponse<string>>)______func(Client, ______arguments)).ConfigureAwait(false);
            return ______result;
        }

        /// <summary>
        /// Explicit Print. The same three values in the same order as the public Print, looked up
        /// with ______typeParameters9.
        /// </summary>
        async global::System.Threading.Tasks.Task<global::Refit.IApiResponse> global::CalleNix.Infra.ExternalServices.Agent.IAgentRefitClient.Print(global::CalleNix.Domain.Models.VirtualQueues.VirtualQueuesPrintInput input, global::Refit.StreamPart streams, global::System.Threading.CancellationToken cToken)
        {
            // This order has to match ______typeParameters9 exactly, or the input model and the
            // stream part would be bound to each other's parameters.
            var ______arguments = new object[] { input, streams, cToken };
            var ______func = requestBuilder.BuildRestResultFuncForMethod("Print", ______typeParameters9);
            var ______result = await ((global::System.Threading.Tasks.Task<global::Refit.IApiResponse>)______func(Client, ______arguments)).ConfigureAwait(false);
            return ______result;
        }

        /// <summary>
        /// Explicit AddMappedQueue, the last operation of this interface. It is paired with
        /// ______typeParameters10.
        /// </summary>
        async global::System.Threading.Tasks.Task<global::Refit.IApiResponse<string>> global::CalleNix.Infra.ExternalServices.Agent.IAgentRefitClient.AddMappedQueue(global::CalleNix.Domain.Models.VirtualQueues.AddMappedQueueInput input, global::System.Threading.CancellationToken cToken)
        {
            var ______arguments = new object[] { input, cToken };
            var ______func = requestBuilder.BuildRestResultFuncForMethod("AddMappedQueue", ______typeParameters10);
            var ______result = await ((global::System.Threading.Tasks.Task<global::Refit.IApiResponse<string>>)______func(Client, ______arguments)).ConfigureAwait(false);
            return ______result;
        }
    }

    /// <summary>
    /// Implements IHostRefitClient with thirteen operations, each present as a public method and as
    /// an explicit interface implementation with the same body. Most take an
    /// IEnumerable&lt;string&gt; named parameters plus a token. GetPrinters instead takes a
    /// sequence of HostGetPrintersQuery, and GetDomains takes only the token. Where the strings end
    /// up in the request is decided by the interface method, not here.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::CalleNix.InfraRefitInternalGenerated.Preserve]
    [global::System.Reflection.Obfuscation(Exclude=true)]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    private class CalleNixInfraExternalServicesHostIHostRefitClient
        : global::CalleNix.Infra.ExternalServices.Host.IHostRefitClient
    {
        /// <summary>
        /// Twenty-six arrays. This unsuffixed array and 0 through 11 serve the public methods, in
        /// declaration order, and 12 through 24 serve the explicit implementations in the same
        /// order. For example, GetControlSettings uses this one publicly and ______typeParameters12
        /// explicitly.
        /// </summary>
        static readonly global::System.Type[] ______typeParameters = new global::System.Type[] { typeof(global::System.Collections.Generic.IEnumerable<string>), typeof(global::System.Threading.CancellationToken) };
        static readonly global::System.Type[] ______typeParameters0 = new global::System.Type[] { typeof(global::System.Collections.Generic.IEnumerable<string>), typeof(global::System.Threading.CancellationToken) };
        static readonly global::System.Type[] ______typeParameters1 = new global::System.Type[] { typeof(global::System.Collections.Generic.IEnumerable<string>), typeof(global::System.Threading.CancellationToken) };
        /// <summary>
        /// GetPrinters is the only Host operation whose first parameter type is a
        /// HostGetPrintersQuery sequence. ______typeParameters15 repeats it for the explicit copy.
        /// </summary>
        static readonly global::System.Type[] ______typeParameters2 = new global::System.Type[] { typeof(global::System.Collections.Generic.IEnumerable<global::CalleNix.Domain.Models.HostGetPrintersQuery>), typeof(global::System.Threading.CancellationToken) };
        static readonly global::System.Type[] ______typeParameters3 = new global::System.Type[] { typeof(global::System.Collections.Generic.IEnumerable<string>), typeof(global::System.Threading.CancellationToken) };
        static readonly global::System.Type[] ______typeParameters4 = new global::System.Type[] { typeof(global::System.Collections.Generic.IEnumerable<string>), typeof(global::System.Threading.CancellationToken) };
        static readonly global::System.Type[] ______typeParameters5 = new global::System.Type[] { typeof(global::System.Collections.Generic.IEnumerable<string>), typeof(global::System.Threading.CancellationToken) };
        static readonly global::System.Type[] ______typeParameters6 = new global::System.Type[] { typeof(global::System.Collections.Generic.IEnumerable<string>), typeof(global::System.Threading.CancellationToken) };
        static readonly global::System.Type[] ______typeParameters7 = new global::System.Type[] { typeof(global::System.Collections.Generic.IEnumerable<string>), typeof(global::System.Threading.CancellationToken) };
        /// <summary>
        /// GetDomains takes no data argument, so its array holds only the token type.
        /// ______typeParameters21 is its explicit twin.
        /// </summary>
        static readonly global::System.Type[] ______typeParameters8 = new global::System.Type[] { typeof(global::System.Threading.CancellationToken) };
        static readonly global::System.Type[] ______typeParameters9 = new global::System.Type[] { typeof(global::System.Collections.Generic.IEnumerable<string>), typeof(global::System.Threading.CancellationToken) };
        static readonly global::System.Type[] ______typeParameters10 = new global::System.Type[] { typeof(global::System.Collections.Generic.IEnumerable<string>), typeof(global::System.Threading.CancellationToken) };
        static readonly global::System.Type[] ______typeParameters11 = new global::System.Type[] { typeof(global::System.Collections.Generic.IEnumerable<string>), typeof(global::System.Threading.CancellationToken) };
        static readonly global::System.Type[] ______typeParameters12 = new global::System.Type[] { typeof(global::System.Collections.Generic.IEnumerable<string>), typeof(global::System.Threading.CancellationToken) };
        static readonly global::System.Type[] ______typeParameters13 = new global::System.Type[] { typeof(global::System.Collections.Generic.IEnumerable<string>), typeof(global::System.Threading.CancellationToken) };
        static readonly global::System.Type[] ______typeParameters14 = new global::System.Type[] { typeof(global::System.Collections.Generic.IEnumerable<string>), typeof(global::System.Threading.CancellationToken) };
        /// <summary>
        /// The explicit GetPrinters array: it must keep HostGetPrintersQuery as the element type,
        /// or no interface method named GetPrinters would match the string-sequence signature.
        /// </summary>
        static readonly global::System.Type[] ______typeParameters15 = new global::System.Type[] { typeof(global::System.Collections.Generic.IEnumerable<global::CalleNix.Domain.Models.HostGetPrintersQuery>), typeof(global::System.Threading.CancellationToken) };
        static readonly global::System.Type[] ______typeParameters16 = new global::System.Type[] { typeof(global::System.Collections.Generic.IEnumerable<string>), typeof(global::System.Threading.CancellationToken) };
        static readonly global::System.Type[] ______typeParameters17 = new global::System.Type[] { typeof(global::System.Collections.Generic.IEnumerable<string>), typeof(global::System.Threading.CancellationToken) };
        static readonly global::System.Type[] ______typeParameters18 = new global::System.Type[] { typeof(global::System.Collections.Generic.IEnumerable<string>), typeof(global::System.Threading.CancellationToken) };
        static readonly global::System.Type[] ______typeParameters19 = new global::System.Type[] { typeof(global::System.Collections.Generic.IEnumerable<string>), typeof(global::System.Threading.CancellationToken) };
        static readonly global::System.Type[] ______typeParameters20 = new global::System.Type[] { typeof(global::System.Collections.Generic.IEnumerable<string>), typeof(global::System.Threading.CancellationToken) };
        /// <summary>
        /// The explicit GetDomains array, holding only the token type, like ______typeParameters8.
        /// </summary>
        static readonly global::System.Type[] ______typeParameters21 = new global::System.Type[] { typeof(global::System.Threading.CancellationToken) };
        static readonly global::System.Type[] ______typeParameters22 = new global::System.Type[] { typeof(global::System.Collections.Generic.IEnumerable<string>), typeof(global::System.Threading.CancellationToken) };
        static readonly global::System.Type[] ______typeParameters23 = new global::System.Type[] { typeof(global::System.Collections.Generic.IEnumerable<string>), typeof(global::System.Threading.CancellationToken) };
        static readonly global::System.Type[] ______typeParameters24 = new global::System.Type[] { typeof(global::System.Collections.Generic.IEnumerable<string>), typeof(global::System.Threading.CancellationToken) };

        /// <summary>
        /// Resolves each Host operation by name and parameter types into a request function. It is
        /// set once in the constructor.
        /// </summary>
        readonly global::Refit.IRequestBuilder requestBuilder;

        /// <summary>
        /// Shared by all thirteen operations of this instance, so a base address or default header
        /// set on it affects every Host request.
        /// </summary>
        public global::System.Net.Http.HttpClient Client { get; }
        /// <summary>
        /// Stores both dependencies without checks, in the same way as the Agent client's
        /// constructor.
        /// </summary>
        public CalleNixInfraExternalServicesHostIHostRefitClient(global::System.Net.Http.HttpClient client, global::Refit.IRequestBuilder requestBuilder)
        {
            Client = client;
            this.requestBuilder = requestBuilder;
        }


        /// <summary>
        /// Requests control settings, passing the whole string sequence as one argument. The
        /// response content is deserialized to ControlSettings.
        /// </summary>
        public async global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::CalleNix.Domain.Models.Settings.Host.ControlSettings>> GetControlSettings(global::System.Collections.Generic.IEnumerable<string> parameters, global::System.Threading.CancellationToken cToken)
        {
            // The sequence is passed as a single value, not spread out; an empty sequence is
            // passed through as it is.
            var ______arguments = new object[] { parameters, cToken };
            var ______func = requestBuilder.BuildRestResultFuncForMethod("GetControlSettings", ______typeParameters);
            var ______result = await ((global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::CalleNix.Domain.Models.Settings.Host.ControlSettings>>)______func(Client, ______arguments)).ConfigureAwait(false);
            return ______result;
        }

        /// <summary>
        /// Sends the SendPrintLogFile request built from the string sequence and returns the
        /// response content as a string.
        /// </summary>
        public async global::System.Threading.Tasks.Task<global::Refit.IApiResponse<string>> SendPrintLogFile(global::System.Collections.Generic.IEnumerable<string> parameters, global::System.Threading.CancellationToken cToken)
        {
            var ______arguments = new object[] { parameters, cToken };
            var ______func = requestBuilder.BuildRestResultFuncForMethod("SendPrintLogFile", ______typeParameters0);
            var ______result = await ((global::System.Threading.Tasks.Task<global::Refit.IApiResponse<string>>)______func(Client, ______arguments)).ConfigureAwait(false);
            return ______result;
        }

        /// <summary>
        /// Same shape as SendPrintLogFile but under its own method name, so Refit resolves a
        /// different interface method and request.
        /// </summary>
        public async global::System.Threading.Tasks.Task<global::Refit.IApiResponse<string>> SendStatusLogFile(global::System.Collections.Generic.IEnumerable<string> parameters, global::System.Threading.CancellationToken cToken)
        {
            var ______arguments = new object[] { parameters, cToken };
            var ______func = requestBuilder.BuildRestResultFuncForMethod("SendStatusLogFile", ______typeParameters1);
            var ______result = await ((global::System.Threading.Tasks.Task<global::Refit.IApiResponse<string>>)______func(Client, ______arguments)).ConfigureAwait(false);
            return ______result;
        }

        /// <summary>
        /// Passes the HostGetPrintersQuery items as one argument and returns the response content
        /// as a string, leaving any parsing to the caller.
        /// </summary>
        public async global::System.Threading.Tasks.Task<global::Refit.IApiResponse<string>> GetPrinters(global::System.Collections.Generic.IEnumerable<global::CalleNix.Domain.Models.HostGetPrintersQuery> printerInfoQueries, global::System.Threading.CancellationToken cToken)
        {
            // printerInfoQueries first, then the token, matching ______typeParameters2.
            var ______arguments = new object[] { printerInfoQueries, cToken };
            var ______func = requestBuilder.BuildRestResultFuncForMethod("GetPrinters", ______typeParameters2);
            var ______result = await ((global::System.Threading.Tasks.Task<global::Refit.IApiResponse<string>>)______func(Client, ______arguments)).ConfigureAwait(false);
            return ______result;
        }

        /// <summary>
        /// Takes the string sequence and returns the response content as a string. It is resolved
        /// separately from GetPrinters because the name differs.
        /// </summary>
        public async global::System.Threading.Tasks.Task<global::Refit.IApiResponse<string>> GetPrinterV2(global::System.Collections.Generic.IEnumerable<string> parameters, global::System.Threading.CancellationToken cToken)
        {
            var ______arguments = new object[] { parameters, cToken };
            var ______func = requestBuilder.BuildRestResultFuncForMethod("GetPrinterV2", ______typeParameters3);
            var ______result = await ((global::System.Threading.Tasks.Task<global::Refit.IApiResponse<string>>)______func(Client, ______arguments)).ConfigureAwait(false);
            return ______result;
        }

        /// <summary>
        /// Returns content deserialized to HostPrintResult.
        /// </summary>
        public async global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::CalleNix.Domain.Models.HostPrintResult>> GetUserProfileLocalPrint(global::System.Collections.Generic.IEnumerable<string> parameters, global::System.Threading.CancellationToken cToken)
        {
            var ______arguments = new object[] { parameters, cToken };
            var ______func = requestBuilder.BuildRestResultFuncForMethod("GetUserProfileLocalPrint", ______typeParameters4);
            var ______result = await ((global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::CalleNix.Domain.Models.HostPrintResult>>)______func(Client, ______arguments)).ConfigureAwait(false);
            return ______result;
        }

        /// <summary>
        /// Sends a cancel request built from the string sequence and returns the response content
        /// as a string.
        /// </summary>
        public async global::System.Threading.Tasks.Task<global::Refit.IApiResponse<string>> CancelJob(global::System.Collections.Generic.IEnumerable<string> parameters, global::System.Threading.CancellationToken cToken)
        {
            var ______arguments = new object[] { parameters, cToken };
            var ______func = requestBuilder.BuildRestResultFuncForMethod("CancelJob", ______typeParameters5);
            var ______result = await ((global::System.Threading.Tasks.Task<global::Refit.IApiResponse<string>>)______func(Client, ______arguments)).ConfigureAwait(false);
            return ______result;
        }

        /// <summary>
        /// Returns content deserialized to HostAccessAuthenticateResultToSession.
        /// GetSessionInformation below declares the same response type, but the two are resolved by
        /// different method names.
        /// </summary>
        public async global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::CalleNix.Domain.Models.HostAccessAuthenticateResultToSession>> AuthenticateUserToSession(global::System.Collections.Generic.IEnumerable<string> parameters, global::System.Threading.CancellationToken cToken)
        {
            var ______arguments = new object[] { parameters, cToken };
            var ______func = requestBuilder.BuildRestResultFuncForMethod("AuthenticateUserToSession", ______typeParameters6);
            var ______result = await ((global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::CalleNix.Domain.Models.HostAccessAuthenticateResultToSession>>)______func(Client, ______arguments)).ConfigureAwait(false);
            return ______result;
        }

        /// <summary>
        /// Same argument and response types as AuthenticateUserToSession. Only the method name
        /// passed to the builder tells the two requests apart.
        /// </summary>
        public async global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::CalleNix.Domain.Models.HostAccessAuthenticateResultToSession>> GetSessionInformation(global::System.Collections.Generic.IEnumerable<string> parameters, global::System.Threading.CancellationToken cToken)
        {
            var ______arguments = new object[] { parameters, cToken };
            var ______func = requestBuilder.BuildRestResultFuncForMethod("GetSessionInformation", ______typeParameters7);
            var ______result = await ((global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::CalleNix.Domain.Models.HostAccessAuthenticateResultToSession>>)______func(Client, ______arguments)).ConfigureAwait(false);
            return ______result;
        }

        /// <summary>
        /// The only public Host method whose arguments array holds just the token. The content is
        /// deserialized to HostDomainListResult.
        /// </summary>
        public async global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::CalleNix.Domain.Models.HostDomainListResult>> GetDomains(global::System.Threading.CancellationToken cToken)
        {
            // Without a data argument, everything the request carries comes from the interface
            // method and the HttpClient.
            var ______arguments = new object[] { cToken };
            var ______func = requestBuilder.BuildRestResultFuncForMethod("GetDomains", ______typeParameters8);
            var ______result = await ((global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::CalleNix.Domain.Models.HostDomainListResult>>)______func(Client, ______arguments)).ConfigureAwait(false);
            return ______result;
        }

        /// <summary>
        /// Returns content deserialized to HostAccessAccounts, a type from the HostModels namespace
        /// rather than Models.
        /// </summary>
        public async global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::CalleNix.Domain.Models.HostModels.HostAccessAccounts>> GetAccounts(global::System.Collections.Generic.IEnumerable<string> parameters, global::System.Threading.CancellationToken cToken)
        {
            var ______arguments = new object[] { parameters, cToken };
            var ______func = requestBuilder.BuildRestResultFuncForMethod("GetAccounts", ______typeParameters9);
            var ______result = await ((global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::CalleNix.Domain.Models.HostModels.HostAccessAccounts>>)______func(Client, ______arguments)).ConfigureAwait(false);
            return ______result;
        }

        /// <summary>
        /// Returns content deserialized to HostPrinterDeviceInfo.
        /// </summary>
        public async global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::CalleNix.Domain.Models.HostPrinterDeviceInfo>> AddPrinter(global::System.Collections.Generic.IEnumerable<string> parameters, global::System.Threading.CancellationToken cToken)
        {
            var ______arguments = new object[] { parameters, cToken };
            var ______func = requestBuilder.BuildRestResultFuncForMethod("AddPrinter", ______typeParameters10);
            var ______result = await ((global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::CalleNix.Domain.Models.HostPrinterDeviceInfo>>)______func(Client, ______arguments)).ConfigureAwait(false);
            return ______result;
        }

        /// <summary>
        /// Returns content deserialized to HostJobCostResult. It is the last public Host method and
        /// uses ______typeParameters11.
        /// </summary>
        public async global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::CalleNix.Domain.Models.HostJobCostResult>> GetJobCost(global::System.Collections.Generic.IEnumerable<string> parameters, global::System.Threading.CancellationToken cToken)
        {
            var ______arguments = new object[] { parameters, cToken };
            var ______func = requestBuilder.BuildRestResultFuncForMethod("GetJobCost", ______typeParameters11);
            var ______result = await ((global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::CalleNix.Domain.Models.HostJobCostResult>>)______func(Client, ______arguments)).ConfigureAwait(false);
            return ______result;
        }

        /// <summary>
        /// First explicit Host implementation, reached by calls through IHostRefitClient. It
        /// mirrors the public GetControlSettings but passes ______typeParameters12.
        /// </summary>
        async global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::CalleNix.Domain.Models.Settings.Host.ControlSettings>> global::CalleNix.Infra.ExternalServices.Host.IHostRefitClient.GetControlSettings(global::System.Collections.Generic.IEnumerable<string> parameters, global::System.Threading.CancellationToken cToken)
        {
            var ______arguments = new object[] { parameters, cToken };
            var ______func = requestBuilder.BuildRestResultFuncForMethod("GetControlSettings", ______typeParameters12);
            var ______result = await ((global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::CalleNix.Domain.Models.Settings.Host.ControlSettings>>)______func(Client, ______arguments)).ConfigureAwait(false);
            return ______result;
        }

        /// <summary>
        /// Explicit SendPrintLogFile, using ______typeParameters13.
        /// </summary>
        async global::System.Threading.Tasks.Task<global::Refit.IApiResponse<string>> global::CalleNix.Infra.ExternalServices.Host.IHostRefitClient.SendPrintLogFile(global::System.Collections.Generic.IEnumerable<string> parameters, global::System.Threading.CancellationToken cToken)
        {
            var ______arguments = new object[] { parameters, cToken };
            var ______func = requestBuilder.BuildRestResultFuncForMethod("SendPrintLogFile", ______typeParameters13);
            var ______result = await ((global::System.Threading.Tasks.Task<global::Refit.IApiResponse<string>>)______func(Client, ______arguments)).ConfigureAwait(false);
            return ______result;
        }

        /// <summary>
        /// Explicit SendStatusLogFile, using ______typeParameters14.
        /// </summary>
        async global::System.Threading.Tasks.Task<global::Refit.IApiResponse<string>> global::CalleNix.Infra.ExternalServices.Host.IHostRefitClient.SendStatusLogFile(global::System.Collections.Generic.IEnumerable<string> parameters, global::System.Threading.CancellationToken cToken)
        {
            var ______arguments = new object[] { parameters, cToken };
            var ______func = requestBuilder.BuildRestResultFuncForMethod("SendStatusLogFile", ______typeParameters14);
            var ______result = await ((global::System.Threading.Tasks.Task<global::Refit.IApiResponse<string>>)______func(Client, ______arguments)).ConfigureAwait(false);
            return ______result;
        }

        /// <summary>
        /// Explicit GetPrinters. It takes the HostGetPrintersQuery sequence like the public version
        /// and is looked up with ______typeParameters15.
        /// </summary>
        async global::System.Threading.Tasks.Task<global::Refit.IApiResponse<string>> global::CalleNix.Infra.ExternalServices.Host.IHostRefitClient.GetPrinters(global::System.Collections.Generic.IEnumerable<global::CalleNix.Domain.Models.HostGetPrintersQuery> printerInfoQueries, global::System.Threading.CancellationToken cToken)
        {
            var ______arguments = new object[] { printerInfoQueries, cToken };
            var ______func = requestBuilder.BuildRestResultFuncForMethod("GetPrinters", ______typeParameters15);
            var ______result = await ((global::System.Threading.Tasks.Task<global::Refit.IApiResponse<string>>)______func(Client, ______arguments)).ConfigureAwait(false);
            return ______result;
        }

        /// <summary>
        /// Explicit GetPrinterV2, using ______typeParameters16.
        /// </summary>
        async global::System.Threading.Tasks.Task<global::Refit.IApiResponse<string>> global::CalleNix.Infra.ExternalServices.Host.IHostRefitClient.GetPrinterV2(global::System.Collections.Generic.IEnumerable<string> parameters, global::System.Threading.CancellationToken cToken)
        {
            var ______arguments = new object[] { parameters, cToken };
            var ______func = requestBuilder.BuildRestResultFuncForMethod("GetPrinterV2", ______typeParameters16);
            var ______result = await ((global::System.Threading.Tasks.Task<global::Refit.IApiResponse<string>>)______func(Client, ______arguments)).ConfigureAwait(false);
            return ______result;
        }

        /// <summary>
        /// Explicit GetUserProfileLocalPrint, returning the HostPrintResult wrapper.
        /// </summary>
        async global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::CalleNix.Domain.Models.HostPrintResult>> global::CalleNix.Infra.ExternalServices.Host.IHostRefitClient.GetUserProfileLocalPrint(global::System.Collections.Generic.IEnumerable<string> parameters, global::System.Threading.CancellationToken cToken)
        {
            var ______arguments = new object[] { parameters, cToken };
            var ______func = requestBuilder.BuildRestResultFuncForMethod("GetUserProfileLocalPrint", ______typeParameters17);
            var ______result = await ((global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::CalleNix.Domain.Models.HostPrintResult>>)______func(Client, ______arguments)).ConfigureAwait(false);
            return ______result;
        }

        /// <summary>
        /// Explicit CancelJob. The response content comes back as a string.
        /// </summary>
        async global::System.Threading.Tasks.Task<global::Refit.IApiResponse<string>> global::CalleNix.Infra.ExternalServices.Host.IHostRefitClient.CancelJob(global::System.Collections.Generic.IEnumerable<string> parameters, global::System.Threading.CancellationToken cToken)
        {
            var ______arguments = new object[] { parameters, cToken };
            var ______func = requestBuilder.BuildRestResultFuncForMethod("CancelJob", ______typeParameters18);
            var ______result = await ((global::System.Threading.Tasks.Task<global::Refit.IApiResponse<string>>)______func(Client, ______arguments)).ConfigureAwait(false);
            return ______result;
        }

        /// <summary>
        /// Explicit AuthenticateUserToSession, paired with ______typeParameters19.
        /// </summary>
        async global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::CalleNix.Domain.Models.HostAccessAuthenticateResultToSession>> global::CalleNix.Infra.ExternalServices.Host.IHostRefitClient.AuthenticateUserToSession(global::System.Collections.Generic.IEnumerable<string> parameters, global::System.Threading.CancellationToken cToken)
        {
            var ______arguments = new object[] { parameters, cToken };
            var ______func = requestBuilder.BuildRestResultFuncForMethod("AuthenticateUserToSession", ______typeParameters19);
            var ______result = await ((global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::CalleNix.Domain.Models.HostAccessAuthenticateResultToSession>>)______func(Client, ______arguments)).ConfigureAwait(false);
            return ______result;
        }

        /// <summary>
        /// Explicit GetSessionInformation, paired with ______typeParameters20.
        /// </summary>
        async global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::CalleNix.Domain.Models.HostAccessAuthenticateResultToSession>> global::CalleNix.Infra.ExternalServices.Host.IHostRefitClient.GetSessionInformation(global::System.Collections.Generic.IEnumerable<string> parameters, global::System.Threading.CancellationToken cToken)
        {
            var ______arguments = new object[] { parameters, cToken };
            var ______func = requestBuilder.BuildRestResultFuncForMethod("GetSessionInformation", ______typeParameters20);
            var ______result = await ((global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::CalleNix.Domain.Models.HostAccessAuthenticateResultToSession>>)______func(Client, ______arguments)).ConfigureAwait(false);
            return ______result;
        }

        /// <summary>
        /// Explicit GetDomains, whose arguments array holds only the token.
        /// </summary>
        async global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::CalleNix.Domain.Models.HostDomainListResult>> global::CalleNix.Infra.ExternalServices.Host.IHostRefitClient.GetDomains(global::System.Threading.CancellationToken cToken)
        {
            var ______arguments = new object[] { cToken };
            var ______func = requestBuilder.BuildRestResultFuncForMethod("GetDomains", ______typeParameters21);
            var ______result = await ((global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::CalleNix.Domain.Models.HostDomainListResult>>)______func(Client, ______arguments)).ConfigureAwait(false);
            return ______result;
        }

        /// <summary>
        /// Explicit GetAccounts, paired with ______typeParameters22.
        /// </summary>
        async global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::CalleNix.Domain.Models.HostModels.HostAccessAccounts>> global::CalleNix.Infra.ExternalServices.Host.IHostRefitClient.GetAccounts(global::System.Collections.Generic.IEnumerable<string> parameters, global::System.Threading.CancellationToken cToken)
        {
            var ______arguments = new object[] { parameters, cToken };
            var ______func = requestBuilder.BuildRestResultFuncForMethod("GetAccounts", ______typeParameters22);
            var ______result = await ((global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::CalleNix.Domain.Models.HostModels.HostAccessAccounts>>)______func(Client, ______arguments)).ConfigureAwait(false);
            return ______result;
        }

        /// <summary>
        /// Explicit AddPrinter, paired with ______typeParameters23.
        /// </summary>
        async global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::CalleNix.Domain.Models.HostPrinterDeviceInfo>> global::CalleNix.Infra.ExternalServices.Host.IHostRefitClient.AddPrinter(global::System.Collections.Generic.IEnumerable<string> parameters, global::System.Threading.CancellationToken cToken)
        {
            var ______arguments = new object[] { parameters, cToken };
            var ______func = requestBuilder.BuildRestResultFuncForMethod("AddPrinter", ______typeParameters23);
            var ______result = await ((global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::CalleNix.Domain.Models.HostPrinterDeviceInfo>>)______func(Client, ______arguments)).ConfigureAwait(false);
            return ______result;
        }

        /// <summary>
        /// Explicit GetJobCost, the last Host operation, using ______typeParameters24.
        /// </summary>
        async global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::CalleNix.Domain.Models.HostJobCostResult>> global::CalleNix.Infra.ExternalServices.Host.IHostRefitClient.GetJobCost(global::System.Collections.Generic.IEnumerable<string> parameters, global::System.Threading.CancellationToken cToken)
        {
            var ______arguments = new object[] { parameters, cToken };
            var ______func = requestBuilder.BuildRestResultFuncForMethod("GetJobCost", ______typeParameters24);
            var ______result = await ((global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::CalleNix.Domain.Models.HostJobCostResult>>)______func(Client, ______arguments)).ConfigureAwait(false);
            return ______result;
        }
    }

    /// <summary>
    /// Implements IReleaserRefitClient with three operations, each present as a public method and
    /// as an explicit interface implementation. Two take a string sequence and return a
    /// deserialized model. AddServerDocument sends a ServerSecurePrintInput and returns only the
    /// bodiless response.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::CalleNix.InfraRefitInternalGenerated.Preserve]
    [global::System.Reflection.Obfuscation(Exclude=true)]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    private class CalleNixInfraExternalServicesReleaserIReleaserRefitClient
        : global::CalleNix.Infra.ExternalServices.Releaser.IReleaserRefitClient
    {
        /// <summary>
        /// Six arrays: this one, 0 and 1 serve AddDocuments_v2, DeleteDocument and
        /// AddServerDocument publicly; 2, 3 and 4 serve the same three explicitly.
        /// </summary>
        static readonly global::System.Type[] ______typeParameters = new global::System.Type[] { typeof(global::System.Collections.Generic.IEnumerable<string>), typeof(global::System.Threading.CancellationToken) };
        static readonly global::System.Type[] ______typeParameters0 = new global::System.Type[] { typeof(global::System.Collections.Generic.IEnumerable<string>), typeof(global::System.Threading.CancellationToken) };
        /// <summary>
        /// AddServerDocument takes a model instead of a string sequence, so its array differs from
        /// the other two. ______typeParameters4 repeats it.
        /// </summary>
        static readonly global::System.Type[] ______typeParameters1 = new global::System.Type[] { typeof(global::CalleNix.Domain.Models.ReleaserModels.ServerSecurePrintInput), typeof(global::System.Threading.CancellationToken) };
        static readonly global::System.Type[] ______typeParameters2 = new global::System.Type[] { typeof(global::System.Collections.Generic.IEnumerable<string>), typeof(global::System.Threading.CancellationToken) };
        static readonly global::System.Type[] ______typeParameters3 = new global::System.Type[] { typeof(global::System.Collections.Generic.IEnumerable<string>), typeof(global::System.Threading.CancellationToken) };
        static readonly global::System.Type[] ______typeParameters4 = new global::System.Type[] { typeof(global::CalleNix.Domain.Models.ReleaserModels.ServerSecurePrintInput), typeof(global::System.Threading.CancellationToken) };

        /// <summary>
        /// Resolves each Releaser operation into a request function. It is set once in the
        /// constructor.
        /// </summary>
        readonly global::Refit.IRequestBuilder requestBuilder;

        /// <summary>
        /// Carries every Releaser request, so its base address and default headers apply to all
        /// three operations.
        /// </summary>
        public global::System.Net.Http.HttpClient Client { get; }
        /// <summary>
        /// Stores both dependencies without checks, in the same way as the other two clients.
        /// </summary>
        public CalleNixInfraExternalServicesReleaserIReleaserRefitClient(global::System.Net.Http.HttpClient client, global::Refit.IRequestBuilder requestBuilder)
        {
            Client = client;
            this.requestBuilder = requestBuilder;
        }


        /// <summary>
        /// The name passed to the builder keeps the _v2 suffix exactly, since the interface method
        /// is matched by its name. The response content is deserialized to LocalSecurePrintOutput.
        /// </summary>
        public async global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::CalleNix.Domain.Models.ReleaserModels.LocalSecurePrintOutput>> AddDocuments_v2(global::System.Collections.Generic.IEnumerable<string> parameters, global::System.Threading.CancellationToken cToken)
        {
            var ______arguments = new object[] { parameters, cToken };
            var ______func = requestBuilder.BuildRestResultFuncForMethod("AddDocuments_v2", ______typeParameters);
            var ______result = await ((global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::CalleNix.Domain.Models.ReleaserModels.LocalSecurePrintOutput>>)______func(Client, ______arguments)).ConfigureAwait(false);
            return ______result;
        }

        /// <summary>
        /// Returns content deserialized to LocalSecurePrintGenericResult.
        /// </summary>
        public async global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::CalleNix.Domain.Models.ReleaserModels.LocalSecurePrintGenericResult>> DeleteDocument(global::System.Collections.Generic.IEnumerable<string> parameters, global::System.Threading.CancellationToken cToken)
        {
            var ______arguments = new object[] { parameters, cToken };
            var ______func = requestBuilder.BuildRestResultFuncForMethod("DeleteDocument", ______typeParameters0);
            var ______result = await ((global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::CalleNix.Domain.Models.ReleaserModels.LocalSecurePrintGenericResult>>)______func(Client, ______arguments)).ConfigureAwait(false);
            return ______result;
        }

        /// <summary>
        /// Sends a ServerSecurePrintInput and returns the non-generic IApiResponse. The caller
        /// therefore sees status and error but no body.
        /// </summary>
        public async global::System.Threading.Tasks.Task<global::Refit.IApiResponse> AddServerDocument(global::CalleNix.Domain.Models.ReleaserModels.ServerSecurePrintInput input, global::System.Threading.CancellationToken cToken)
        {
            var ______arguments = new object[] { input, cToken };
            var ______func = requestBuilder.BuildRestResultFuncForMethod("AddServerDocument", ______typeParameters1);
            var ______result = await ((global::System.Threading.Tasks.Task<global::Refit.IApiResponse>)______func(Client, ______arguments)).ConfigureAwait(false);
            return ______result;
        }

        /// <summary>
        /// Explicit AddDocuments_v2, reached through IReleaserRefitClient. It is paired with
        /// ______typeParameters2.
        /// </summary>
        async global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::CalleNix.Domain.Models.ReleaserModels.LocalSecurePrintOutput>> global::CalleNix.Infra.ExternalServices.Releaser.IReleaserRefitClient.AddDocuments_v2(global::System.Collections.Generic.IEnumerable<string> parameters, global::System.Threading.CancellationToken cToken)
        {
            var ______arguments = new object[] { parameters, cToken };
            var ______func = requestBuilder.BuildRestResultFuncForMethod("AddDocuments_v2", ______typeParameters2);
            var ______result = await ((global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::CalleNix.Domain.Models.ReleaserModels.LocalSecurePrintOutput>>)______func(Client, ______arguments)).ConfigureAwait(false);
            return ______result;
        }

        /// <summary>
        /// Explicit DeleteDocument, paired with ______typeParameters3.
        /// </summary>
        async global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::CalleNix.Domain.Models.ReleaserModels.LocalSecurePrintGenericResult>> global::CalleNix.Infra.ExternalServices.Releaser.IReleaserRefitClient.DeleteDocument(global::System.Collections.Generic.IEnumerable<string> parameters, global::System.Threading.CancellationToken cToken)
        {
            var ______arguments = new object[] { parameters, cToken };
            var ______func = requestBuilder.BuildRestResultFuncForMethod("DeleteDocument", ______typeParameters3);
            var ______result = await ((global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::CalleNix.Domain.Models.ReleaserModels.LocalSecurePrintGenericResult>>)______func(Client, ______arguments)).ConfigureAwait(false);
            return ______result;
        }

        /// <summary>
        /// Explicit AddServerDocument, paired with ______typeParameters4. Its cast to the
        /// non-generic task type matches the public version.
        /// </summary>
        async global::System.Threading.Tasks.Task<global::Refit.IApiResponse> global::CalleNix.Infra.ExternalServices.Releaser.IReleaserRefitClient.AddServerDocument(global::CalleNix.Domain.Models.ReleaserModels.ServerSecurePrintInput input, global::System.Threading.CancellationToken cToken)
        {
            var ______arguments = new object[] { input, cToken };
            var ______func = requestBuilder.BuildRestResultFuncForMethod("AddServerDocument", ______typeParameters4);
            var ______result = await ((global::System.Threading.Tasks.Task<global::Refit.IApiResponse>)______func(Client, ______arguments)).ConfigureAwait(false);
            return ______result;
        }
    }
}
