/*
 * Looks up database credentials in an encrypted XML file named info.encrypt in the common
 * application data folder. EncryptedFileIO decrypts the file with DES into text, and
 * XmlDataSetTransfers loads that text into a DataSet. When the text is empty or unreadable,
 * XmlDataSetTransfers falls back to an empty credentials table. GetSchemaPassword then scans the
 * first table for a matching row. WriteEncryptedFile is the inverse of ReadEncryptedFile and uses
 * the same key and IV, so files it writes can be read back. A missing or unparsable file does not
 * make a lookup fail; it returns the default password or null instead.
 */
using System;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection.Emit;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace WELRITRO.BL.Data.SqlData
{
  public class SqlPasswordManager : IDisposable
  {
    #region Members, Properties and Constructors

    private bool disposed;
    /// <summary>
    /// Every lookup loads the file into this same DataSet, so on a reused instance rows join the
    /// tables earlier calls filled, and the first matching row still wins.
    /// </summary>
    private DataSet xmlParams;  //credentials info

    public SqlPasswordManager()
    {
      xmlParams = new DataSet()
      {
        Namespace = "BRAMEDOR_NIFRS",
        DataSetName = "Info.Config"
      };
    }

    #endregion

    #region Implemented Interface Methods and Event Handlers

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    #endregion

    #region Extended Methods

    /// <summary>
    /// The disposed flag makes the DataSet get disposed at most once.
    /// </summary>
    private void Dispose(bool disposing)
    {
      if (!disposed)
      {
        if (disposing)
        {
          xmlParams.Dispose();
        }
        disposed = true;
      }
    }

    /// <summary>
    /// When data access permissions change to accomodate anticipated 24 hour usage or other reasons, the
    /// information is stored in the encrypted file info.encrypt; this interface determines the appropriate 
    /// password to assign to the connection string before application database access.  Note that the default
    /// password is used for the connection if the app.config file was properly created.
    /// </summary>
    /// <param name="server">
    /// The name of the server upon which the database may be accessed.
    /// </param>
    /// <param name="schema">
    /// The name of the database itself.
    /// </param>
    /// <param name="user">
    /// The name of the user seeking authentication.
    /// </param>
    /// <returns>
    /// The password to be used to achieve a connection the the database; on error or if credentials for the
    /// requested server, database, and user name are not found, the default password will be returned.
    /// </returns>
    public string GetSchemaPassword(string server, string schema, string user)
    {
      // Arguments are trimmed and lowercased while stored values are only lowercased, so matching
      // ignores case on both sides; a null argument throws here.
      server = server.Trim().ToLower();
      schema = schema.Trim().ToLower();
      user = user.Trim().ToLower();

      var xmlFile = new EncryptedFileIO(DispatchPaths.Combine(DispatchPaths.GetApplicationPath(PATHTYPES.CommonAppDataPath), "info.encrypt"));
      string xmlString = xmlFile.ReadEncryptedFile();
      var xmlTransfers = new XmlDataSetTransfers();
      // ReadXmlData does not throw. A missing file gives an empty string, and empty or unparsable
      // text leaves an empty table with server, user, pwd and schema columns, so the loop below
      // runs zero times.
      xmlParams = xmlTransfers.ReadXmlData(xmlParams, xmlString);

      // the next statements assume the credentials requested exist in the file
      foreach (DataRow row in xmlParams.Tables[0].Rows)
      {
        // A row lookup by a column name the loaded table lacks throws, so the file must provide
        // server, schema, user and pwd.
        if (row["server"].ToString().ToLower() == server && row["schema"].ToString().ToLower() == schema &&
            row["user"].ToString().ToLower() == user)
        {
          // The password is returned as stored, without the trimming the two-argument overload
          // applies.
          return row["pwd"].ToString();
        }
      }

      // Returned whenever no row matches, including for a missing, empty or unparsable file.
      return "DEFAULT_PASSWORD_PLACEHOLDER";
    }

    /// <summary>
    /// Matches on server and schema only and returns the first such row as {user, pwd}, both
    /// trimmed, or null when none matches, so callers must check for null.
    /// </summary>
    public string[] GetSchemaPassword(string server, string schema)
    {
      server = server.Trim().ToLower();
      schema = schema.Trim().ToLower();

      var xmlFile = new EncryptedFileIO(DispatchPaths.Combine(DispatchPaths.GetApplicationPath(PATHTYPES.CommonAppDataPath), "info.encrypt"));
      string xmlString = xmlFile.ReadEncryptedFile();
      var xmlTransfers = new XmlDataSetTransfers();
      xmlParams = xmlTransfers.ReadXmlData(xmlParams, xmlString);

      // the next statements assume the credentials requested exist in the file
      foreach (DataRow row in xmlParams.Tables[0].Rows)
      {
        if (row["server"].ToString().ToLower() == server && row["schema"].ToString().ToLower() == schema)
        {
          return new[] { row["user"].ToString().Trim(), row["pwd"].ToString().Trim() };
        }
      }
      return null;
    }
    #endregion

    #region Objects Defined Local to Data Access Layer

    public class XmlDataSetTransfers
    {
      /// <summary>
      /// XmlDataSetTransfers Constructor.
      /// </summary>
      public XmlDataSetTransfers()
      {

      }

      /// <summary>
      /// Read XML data from a string and generate Datasets.
      /// </summary>
      /// <param name="parameters">
      /// The dataset containing previously loaded configurations for the invoking application; adds or replaces
      /// credentials information on top of prior configuration information.
      /// </param>
      /// <param name="xmlDataString">
      /// The String holding configuration information from the application configuration file (in XML format) to
      /// be merged with any other information in the dataset param.
      /// </param>
      /// <returns>
      /// The dataset will be expanded with newly-loaded configuration for the invoking application.
      /// </returns>
      public DataSet ReadXmlData(DataSet parameters, string xmlDataString)
      {
        // Empty text only ensures the fallback table exists. Otherwise the string passes through
        // ASCII bytes, where any non-ASCII character becomes '?', and DataSet.ReadXml merges it
        // into parameters.
        try
        {
          if (string.IsNullOrEmpty(xmlDataString))
          {
            GenerateBasicParameterDataSet(parameters);
            return parameters; ;
          }

          using (var mstrReadStr = new MemoryStream())
          {
            byte[] data = System.Text.Encoding.ASCII.GetBytes(xmlDataString);
            mstrReadStr.Write(data, 0, data.Length);
            // Rewinds the stream so the reader starts at the first byte just written.
            mstrReadStr.Position = 0;
            // With DTD processing prohibited, a document carrying a DOCTYPE raises XmlException,
            // which the catch below turns into the fallback table.
            var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            using (var xmlReader = XmlReader.Create(mstrReadStr, readerSettings))
            {
              parameters.ReadXml(xmlReader);
            }
            return parameters;
          }
        }
        catch (XmlException xmlExc)
        {
          // Both handlers return the same DataSet, possibly partly loaded, adding the fallback
          // table only if it still has no tables.
          GenerateBasicParameterDataSet(parameters, xmlExc);
          return parameters;
        }
        catch (Exception ex)
        {
          GenerateBasicParameterDataSet(parameters, ex);
          return parameters;
        }
      }

      /// <summary>
      /// Build configuration tables.
      /// </summary>
      /// <param name="parameters">
      /// The dataset containing the configurations annd credentials information.
      /// </param>
      /// <param name="ex">
      /// The exception which, when thrown, indicated a problem in the preceding operation.
      /// </param>
      private static void GenerateBasicParameterDataSet(DataSet parameters, Exception ex = null)
      {
        // Existing tables are left untouched, so the fallback never discards credentials already
        // loaded; otherwise one Info.Config table is added with columns server, user, pwd and
        // schema in that order.
        if (parameters.Tables.Count > 0)
        {
          return;
        }
        parameters.Tables.Add("Info.Config");
        parameters.Tables[0].Columns.Add("server", typeof(string));
        parameters.Tables[0].Columns.Add("user", typeof(string));
        parameters.Tables[0].Columns.Add("pwd", typeof(string));
        parameters.Tables[0].Columns.Add("schema", typeof(string));
      }

      /// <summary>
      /// Print dataset items.
      /// </summary>
      /// <param name="parameters">
      /// The dataset containing the configurations and credentials information.
      /// </param>
      /// <returns>
      /// The configurations and credentials information as a simple string.
      /// </returns>
      [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
      public string WriteXmlData(DataSet parameters)
      {
        // Serialises the DataSet into a MemoryStream, rewinds it and reads it back as text; any
        // exception yields an empty string.
        try
        {
          using (var mstrReadStr = new MemoryStream())
          {
            var xmltw = new XmlTextWriter(mstrReadStr, null);
            parameters.WriteXml(xmltw);
            mstrReadStr.Position = 0;
            using (var rdrRead = new StreamReader(mstrReadStr))
            {
              return rdrRead.ReadToEnd();
            }
          }
        }
        catch (Exception)
        {
          // can't do much other than returning a blank string
        }
        return "";
      }
    }

    public class EncryptedFileIO
    {
      private string EncryptedFileName;

      /// <summary>
      /// Dummy constructor inhibited
      /// </summary>
      private EncryptedFileIO() { }

      /// <summary>
      /// Argument constructor with credentials file name.
      /// </summary>
      /// <param name="fileName">
      /// The name of the credentials file.
      /// </param>
      public EncryptedFileIO(string fileName)
      {
        EncryptedFileName = fileName;
      }

      /// <summary>
      /// Read local encrypted file and decrypt contents.
      /// </summary>
      /// <returns>
      /// The unencrypted copy of the credentials file as a large simple string.
      /// </returns>
      [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
      public string ReadEncryptedFile()
      {
        // Stays empty when the file does not exist, which ReadXmlData treats as having no
        // credentials.
        string myString = "";
        if (File.Exists(EncryptedFileName))
        {
          // FileShare.ReadWrite allows opening the file while other handles have it open for
          // reading or writing.
          using (var fIn = new FileStream(EncryptedFileName,
                       FileMode.Open, FileAccess.Read,
                       FileShare.ReadWrite))
          {
            // Key and IV are the ASCII bytes of a fixed string, the same ones WriteEncryptedFile
            // uses; nothing in this class catches a decryption exception.
            var desdecrypt = new DESCryptoServiceProvider();
            desdecrypt.Key = System.Text.Encoding.ASCII.GetBytes("CHANGEME");
            desdecrypt.IV = System.Text.Encoding.ASCII.GetBytes("CHANGEME");
            using (var cryptoStream = new CryptoStream(fIn,
                            desdecrypt.CreateDecryptor(), CryptoStreamMode.Read))
            {
              using (StreamReader cryptoIn = new StreamReader(cryptoStream))
              {
                // StreamReader decodes the plaintext as UTF-8 by default, which reads the
                // ASCII-only text from WriteEncryptedFile unchanged.
                myString = cryptoIn.ReadToEnd();
              }
            }
          }
        }
        return myString;
      }

      /// <summary>
      /// Encrypt data into a local file.
      /// </summary>
      /// <param name="data">
      /// The unencrypted credentials information as a simple string.
      /// </param>
      [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
      public void WriteEncryptedFile(string data)
      {
        // FileMode.Create replaces any existing file, so each write stores only the given data.
        using (var fOut = new FileStream(EncryptedFileName, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
        {
          using (var desencrypt = new DESCryptoServiceProvider())
          {
            desencrypt.Key = System.Text.Encoding.ASCII.GetBytes("CHANGEME");
            desencrypt.IV = System.Text.Encoding.ASCII.GetBytes("CHANGEME");
            using (var cryptoStream = new CryptoStream(fOut, desencrypt.CreateEncryptor(), CryptoStreamMode.Write))
            {
              // ASCII encoding turns any non-ASCII character into '?', so such characters in the
              // data are lost.
              byte[] dword = System.Text.Encoding.ASCII.GetBytes(data);
              // Disposing the CryptoStream at the end of its using block writes the final padded
              // block before the outer blocks close the file, so the nesting order matters.
              cryptoStream.Write(dword, 0, dword.Length);
            }
          }
        }
      }
    }
  }
  #endregion
}
