/*
 * Builds an Enterprise Library SqlDatabase for one server and catalog, and decides how callers
 * retry failed data access. SetUpFactory assembles the connection string. It uses Windows
 * integrated security for the user "group" and otherwise a password from SqlPasswordManager or
 * from the caller. A caller hands a caught exception to TestRetry, which unwraps Entity Framework
 * wrappers and checks ShouldRetryOn, then rethrows, sleeps with exponential backoff, or throws
 * once the retry limit is reached. The backoff history belongs to each instance, so
 * ClearErrorHistory should follow a success.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Core;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Microsoft.Practices.EnterpriseLibrary.Data.Sql;
using WELRITRO.BL.Data.SqlData.SQL_Data_Classes;

namespace WELRITRO.BL.Data.SqlData
{
  public class ServerAccess : IDisposable
  {
    public string userID { get; set; }
    public string serverName { get; set; }
    public string serverCatalog { get; set; }
    public SqlDatabase sqlDB { get; set; }
    public string connectionName { get; set; }
    /// <summary>
    /// Shared by all instances: each constructor adds one and the first Dispose of an instance
    /// subtracts one, so it counts instances not yet disposed.
    /// </summary>
    public static int serverAccessCount { get; set; }

    /// <summary>
    /// The @format values of GetUpdateInformation: 2 returns every event in time order, any
    /// other value groups duplicate events.
    /// </summary>
    public enum GET_UPDATE_FORMAT { USE_SET_OUTPUT_PARMS = 1, SET_RETURN_VALUES = 2 }


    // List of exceptions for repeated retries
    readonly List<Exception> _exceptionsEncountered = new List<Exception>(); //List of exceptions for repeated retries
    readonly Random _random = new Random();

    static readonly TimeSpan DefaultCoefficient = TimeSpan.FromSeconds(1);
    static readonly TimeSpan DefaultMaxDelay = TimeSpan.FromSeconds(30);

    int _maxRetryCount;
    TimeSpan _maxDelay;

    private bool disposed;

    const int DefaultMaxRetryCount = 5;
    const double DefaultRandomFactor = 1.1;
    const double DefaultExponentialBase = 2.0;

    public ServerAccess()
    {
      serverAccessCount++;
      userID = "";
      serverName = "";
      serverCatalog = "";
      connectionName = "";

      // Default maximum retry count: 5
      _maxRetryCount = DefaultMaxRetryCount;

      // Default maximum delay time :30 secs.
      _maxDelay = DefaultMaxDelay;
    }

    /// <summary>
    /// connectionName defaults to server and catalog joined by a dot, so "srv" and "db" give
    /// "srv.db"; SetUpFactory can replace it later.
    /// </summary>
    public ServerAccess(string serverName, string serverCatalog, string userID, string password) : this()
    {
      this.serverName = serverName;
      this.serverCatalog = serverCatalog;
      this.userID = userID;
      connectionName = serverName + "." + serverCatalog;
    }

    /// <summary>
    /// A call with one string argument or none binds to this overload, because it needs no default
    /// filled in, so SetUpFactory("x") treats x as a connection name, not a password.
    /// </summary>
    public void SetUpFactory(string sqlServerConnectionName = "")
    {
      if (!string.IsNullOrEmpty(sqlServerConnectionName))
      {
        connectionName = sqlServerConnectionName;
      }
      string sqlConnection = "server=" + serverName + ";" +
                             "Initial Catalog=" + serverCatalog + ";" +
                             "Persist Security Info=False;" +
                             "Integrated Security=true;";

      // Any casing of "group" keeps integrated security. For other users GetSchemaPassword
      // supplies the password, and it returns its fixed default when no row matches.
      if (userID.ToLower() != "group")
      {
        SqlPasswordManager sqlPasswordManager = new SqlPasswordManager();
        string pwd = sqlPasswordManager.GetSchemaPassword(serverName, serverCatalog, userID);

        sqlConnection = "server=" + serverName + ";" +
                               "Initial Catalog=" + serverCatalog + ";" +
                               "Persist Security Info=False;" +
                               "User ID=" + userID + ";" +
                               "Password=" + pwd;
      }

      // Each call replaces sqlDB, so a rebuilt connection affects only later commands.
      sqlDB = new SqlDatabase(sqlConnection);
    }

    public void SetUpFactory(string password, string sqlServerConnectionName = "")
    {
      if (!string.IsNullOrEmpty(sqlServerConnectionName))
      {
        connectionName = sqlServerConnectionName;
      }
      string sqlConnection = "server=" + serverName + ";" +
                            "Initial Catalog=" + serverCatalog + ";" +
                            "Persist Security Info=False;" +
                            "User ID=" + userID + ";" +
                            "Password=" + password;

      sqlDB = new SqlDatabase(sqlConnection);
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      // The flag makes repeated Dispose calls decrement serverAccessCount only once.
      if (!disposing || disposed) return;
      disposed = true;
      serverAccessCount--;
    }

    /// <summary>
    /// Only a SqlException whose Number is one of the listed values, or a TimeoutException, counts
    /// as transient; every other exception, including null, returns false.
    /// </summary>
    protected bool ShouldRetryOn(Exception exception)
    {
      if (exception is SqlException sqlExc)
      {
        switch (sqlExc.Number)
        {
          case 64:
          case 233:
          case 10053:
          case 10054:
          case 10060:
          case 40143:
          case 40197:
          case 40501:
          case 40613:
            return true;
        }
      }
      else if (exception is TimeoutException)
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Resets the count GetNextDelay uses, so the next failure starts again at a zero delay.
    /// </summary>
    public void ClearErrorHistory()
    {
      _exceptionsEncountered.Clear();
    }

    public void TestRetry(Exception ex)
    {
      // The handler gets the innermost non-wrapper exception; a wrapper without an inner exception
      // passes null, which is treated as non-transient.
      if (!UnwrapAndHandleException(ex, ShouldRetryOn))
      {
        // A non-transient SQL exception
        ClearErrorHistory();
        // Rebuilds the connection through the one-argument overload, so the password is looked up
        // again and connectionName is kept.
        SetUpFactory();
        throw ex;
      }
      var delay = GetNextDelay(ex);

      if (delay == null)
      {
        throw new RetryLimitExceededException("Maximum retry limit exceeded for data access", ex);
      }

      if (delay < TimeSpan.Zero)
      {
        throw new InvalidOperationException("Negative value for data access delay time");
      }

      // Blocks the calling thread for the backoff; returning normally means another attempt is
      // allowed.
      Thread.Sleep(delay.Value);
    }

    /// <summary>
    /// Returns the amout of time to wait before the next retry for data access.
    /// </summary>
    /// <param name="lastException">
    /// The exception the target operation threw on its last execution.
    /// </param>
    /// <returns>
    /// The delay on the wait before the next retry execution.
    /// </returns>
    protected internal virtual TimeSpan? GetNextDelay(Exception lastException)
    {
      // The exception is recorded before the check. The first call gives index 0 and (2^0-1)=0 ms;
      // later calls give 1000 to 1100, 3000 to 3300, 7000 to 7700 and 15000 to 16500 ms. The sixth
      // call reaches index 5, equal to the limit, and returns null.
      _exceptionsEncountered.Add(lastException);
      var currentRetryCount = _exceptionsEncountered.Count - 1;
      if (currentRetryCount >= _maxRetryCount)
      {
        return null;
      }
      // The jitter factor 1 + NextDouble()*0.1 lies in [1, 1.1); the product is in milliseconds
      // because the coefficient is one second.
      var delay = (Math.Pow(DefaultExponentialBase, currentRetryCount) - 1) *
                  (1.0 + _random.NextDouble()*(DefaultRandomFactor - 1.0))*DefaultCoefficient.TotalMilliseconds;

      return TimeSpan.FromMilliseconds(Math.Min(delay, _maxDelay.TotalMilliseconds));
    }

    /// <summary>
    /// This function will recursively unwrap the exception if it is of wrappable type. If the exception is
    /// not wrappable then it will be passed on to the exceptionHandler which will decide how to handle it.
    /// </summary>
    /// <typeparam name="T">
    /// The type of the object returned from the exception handler.
    /// </typeparam>
    /// <param name="exception">
    /// The exception encountered in the target operation.
    /// </param>
    /// <param name="exceptionHandler">
    /// The Func to process the actual exception
    /// </param>
    /// <returns>
    /// The result of the exception handler for the unwrapped exception.
    /// </returns>
    public static T UnwrapAndHandleException<T>(Exception exception, Func<Exception, T> exceptionHandler)
    {
      // Each wrapper type recurses on its InnerException until an exception of another type, or
      // null, reaches the handler.
      if (exception is EntityException entityException)
      {
        return UnwrapAndHandleException(entityException.InnerException, exceptionHandler);
      }

      if (exception is DbUpdateException updateException)
      {
        return UnwrapAndHandleException(updateException.InnerException, exceptionHandler);
      }

      if (exception is UpdateException uexception)
      {
        return UnwrapAndHandleException(uexception.InnerException, exceptionHandler);
      }

      return exceptionHandler(exception);
    }
  }
}
