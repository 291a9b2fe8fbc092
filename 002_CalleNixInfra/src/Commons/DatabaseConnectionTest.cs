/*
 * Checks whether a PostgreSQL connection can be opened with database settings built from the API
 * input, using the current stored setting for each field the input leaves null. Every failure,
 * including cancellation, ends in a failed result carrying the DatabaseConnectionTestFailed error
 * code instead of an exception.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using FluentResults;

using Microsoft.Extensions.Options;

using CalleNix.Domain.Commons.Crypto;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Features.Loggers;
using CalleNix.Domain.Models.Settings;

using Npgsql;

namespace CalleNix.Infra.Commons;

/// <summary>
/// <inheritdoc cref="IDatabaseConnectionTest"/>
/// </summary>
public class DatabaseConnectionTest(IKeyring keyring, IOptionsMonitor<DatabaseSettings> dbSettings)
	: IDatabaseConnectionTest
{
	/// <inheritdoc cref="IDatabaseConnectionTest"/>

	public async Task<Result> TestConnection(DatabaseSettingsApiInput input, CancellationToken cToken)
	{
		try
		{
			ServerLog.Debug("Testing connection with the database");
			var testSettings = new DatabaseSettings
			{
				DatabaseType = dbSettings.CurrentValue.DatabaseType,
				Host = input.Host ?? dbSettings.CurrentValue.Host,
				Port = input.Port ?? dbSettings.CurrentValue.Port,
				Name = input.Name ?? dbSettings.CurrentValue.Name,
				Username = input.Username ?? dbSettings.CurrentValue.Username
			};
			if (!string.IsNullOrWhiteSpace(input.Password))
				testSettings.Password = input.Password;
			else
			{
				// A blank input password means the stored one is used: it is base64-decoded and
				// decrypted by the keyring, and if either step throws, the stored text is used as
				// is.
				try
				{
					testSettings.Password = keyring.Decrypt(Convert.FromBase64String(dbSettings.CurrentValue.Password));
				}
				catch
				{
					testSettings.Password = dbSettings.CurrentValue.Password;
				}
			}

			await using var connection = new NpgsqlConnection(testSettings.GetConnectionString(""));
			await connection.OpenAsync(cToken);

			// An open call that returns without an Open state also falls through to the failure
			// result.
			if (connection.State == System.Data.ConnectionState.Open)
			{
				ServerLog.Debug("Connection test passed");
				return Result.Ok();
			}
		}
		catch
		{
			//Ignore
		}

		ServerLog.Debug("Connection test failed");

		return Result.Fail(new Error("")
			.WithMetadata("ErrorCode", ErrorCodes.DatabaseConnectionTestFailed));
	}
}
