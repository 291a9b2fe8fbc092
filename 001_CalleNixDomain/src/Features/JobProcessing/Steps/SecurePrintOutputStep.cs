/*
 * Detects a job released by the releaser and prepares it for output. If the job's .nro file
 * exists, it is read, deleted and its JSON loaded onto the job, which marks the job as released; a
 * job already flagged as released needs no file. Released jobs lose their retained flags, have the
 * mono and duplex user prompts turned off, and go through the conversion step. The method returns
 * true for them and false for all other jobs.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Features.JobProcessing.Steps;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.ReleaserModels;
using System.Text.Json;

namespace CalleNix.Domain.Features.JobProcessing.Steps;

public class SecurePrintOutputStep : ISecurePrintOutputStep
{
    private readonly IFileSystem fileSystem;
    private readonly IFile file;   
    private readonly IConversionStep conversionStep;

    /// <summary>
    /// Case-insensitive matching accepts any property name casing in the .nro JSON.
    /// </summary>
    private static readonly JsonSerializerOptions jsonOptions = new() { PropertyNameCaseInsensitive = true, WriteIndented = true};

    public SecurePrintOutputStep(IFileSystem fileSystem, IFile file,  IConversionStep conversionStep)
    {
        this.fileSystem = fileSystem;
        this.file = file;        
        this.conversionStep = conversionStep;
    }

    public async Task<bool> ExecuteStep(PrintJob job, CancellationToken cToken)
    {      
        // Was started by the .NET Releaser
        if(fileSystem.FileExists(job.GetNroFileName()))
        {
            SecurePrintOutput output = GetNro(job.GetNroFileName());
            // A None billing target falls back to account 0 with a corporate target before the
            // output is loaded onto the job.
            if (output.TargetBilling == BillingTarget.None)
            {
                JobContext.Logger.Warning("Nro has a invalid billing target. The print job will be using a corporate account");
                job.Chargeback.AccountId = 0;
                job.Chargeback.BillingTarget = BillingTarget.Corporate;
            }

            SecurePrintOutputLoader.LoadReleaserOutputInfo(job, output);
            job.SecurePrint.IsReleasedByReleaser = true;           
        }

        if (!job.SecurePrint.IsReleasedByReleaser)
        {
            return false;
        }      
                
        JobContext.Logger.Debug("Is releaser output");
        MarkJobAsReleased(job);
        DisableOptionalConversion(job);        
        await conversionStep.ExecuteStep(job, cToken);

        return true;
    }

    private static void MarkJobAsReleased(PrintJob job)
    {
        job.SecurePrint.IsRetainedByReleaser = false;
        job.SecurePrint.IsRetainedLocally = false;
    }

    private static void DisableOptionalConversion(PrintJob job)
    {
        job.Policies.MonoRequiresUserAction = false;
        job.Policies.DuplexRequiresUserAction = false;
    }
    
    private SecurePrintOutput GetNro(string fileName)
    {
        // ISO-8859-1 maps each byte to one character. The file is deleted before parsing, so a
        // malformed file is not found again on a later pass.
        string content = file.ReadAllText(fileName, System.Text.Encoding.GetEncoding("ISO-8859-1"));
        fileSystem.DeleteFile(fileName);        
        JobContext.Logger.Debug("Secure print output:\n{0}", content);
        // JSON that deserializes to null raises JobProcessException; malformed JSON throws the
        // serializer's own exception.
        return JsonSerializer.Deserialize<SecurePrintOutput>(content, jsonOptions) ?? throw new JobProcessException("Secure print output(.nro) is null");         
    }
}
