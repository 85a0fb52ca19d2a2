namespace BRABEVIO.ProcessCommon.Mail
{
	using System;
	using System.IO;
	using System.Collections;
	using System.Diagnostics;
	using System.Web.Mail;
	using BRABEVIO.ProcessCommon.IO;
	using BRABEVIO.ProcessCommon.Global;

  /// <summary>
  /// Sends email with attachments, reporting status through an optional callback.
  /// </summary>
  public class SmtpProcessor
  {
    /// <summary>
    /// The callback receives status and error text. Without one, errors are visible only through
    /// the exit code.
    /// </summary>
    public delegate void MessageDelegate(string message);

    // keeps track of whether a callback has be passed in or not
    private MessageDelegate messageCallback = null;

     /// <summary>Creates a processor without a status callback.</summary>    
    public SmtpProcessor() : this(null) { }
    
    /// <summary>
    /// A null callback is allowed. Messages are then dropped.
    /// </summary>
    public SmtpProcessor(MessageDelegate callbackFunction) 
    { 
      messageCallback = callbackFunction;
    }

    /// <summary> Calls with a message will invoke the delegate if it exists.</summary>
    /// <param name="message"> Message to write to output, determined by callback delegate.</param>    
    private void WriteMessage(String message)
    {
      // The null check is what lets the parameterless constructor skip output.
      if (messageCallback!=null) messageCallback(message);
    }

    /// <summary> Sends an email with attachments.</summary>    
    /// <returns> An exit code indicating success or failure.</returns>   
    /// <param name="paramSmtpServer"> SMTP server - processes who need access should communicate with Networking.</param>  
    /// <param name="paramFrom"> Email from who.</param>  
    /// <param name="paramTo"> Email to who should receive the message.</param>  
    /// <param name="paramSubject"> Email subject.</param>  
    /// <param name="paramBody"> Email message.</param>  
    /// <param name="paramfilenameAttachmentList"> A list of filenames, including full path, to attach.</param>  
    public int SendMail(string paramSmtpServer, string paramFrom, 
      string paramTo, string paramSubject, 
      string paramBody, IList paramfilenameAttachmentList)
    {    
      // default values
      string DEF_SMTPSERVER       = "mail.corp.example";
      // The defaults apply only to null arguments. An empty string replaces them.
      string DEF_FROM             = "process.server@corp.example";
      string DEF_TO               = "ProcessResults@corp.example";
      string DEF_SUBJECT          = "BRABEVIO Process Results";
      string DEF_BODY             = "If you have any questions about this email, please forward it to support@corp.example\r\nand call (555) 010-0100 or (555) 010-0199 for BRABEVIO Lab, Inc. support.";

      // initialize this first to protect against early termination
      int exitCode = Constants.EXITCODE_SUCCESS;

      try 
      {

      // From here on a failure is caught by the outer handler and becomes EXITCODE_FAILURE instead
      // of an exception.
      if (paramSmtpServer != null) DEF_SMTPSERVER = paramSmtpServer;
      if (paramFrom != null) DEF_FROM = paramFrom;
      if (paramTo != null) DEF_TO = paramTo;
      if (paramSubject != null) DEF_SUBJECT = paramSubject;
      if (paramBody != null) DEF_BODY = paramBody;

      // initialize base message
      System.Web.Mail.MailMessage childMessage = new System.Web.Mail.MailMessage();
      childMessage.From = DEF_FROM;
      childMessage.To = DEF_TO;
      childMessage.Subject = DEF_SUBJECT;
      childMessage.Body = DEF_BODY;

      // add attachments using file name in the array
      string attachmentFilename = null;
      // This single flag covers all attachments. Once any file is copied, cleanup later deletes
      // the copies listed in tempFiles, and only those.
      bool useTempFile = false;
      ArrayList tempFiles = new ArrayList();
      if ((paramfilenameAttachmentList != null) && (paramfilenameAttachmentList.Count > 0)) 
      {
        // for each file...
        for (int i=0; i< paramfilenameAttachmentList.Count; i++)
        {
          // no attachment chosen yet for this file
          attachmentFilename = null;

          // get attachment...
          try 
          {
            // try to open it...
            if (File.Exists((string)paramfilenameAttachmentList[i])) 
            {
              // The file is opened for write with shared access only as a probe. If it is locked
              // or read-only the open throws, and the file is copied to TEMP instead.
              StreamReader fileStream = new StreamReader(new FileStream((string)paramfilenameAttachmentList[i], FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite));

              // dispose of attachment
              fileStream.Close();

              // and use it...
              attachmentFilename = (string)paramfilenameAttachmentList[i];
            }
          }
          catch(Exception exHighLevel)
          {
            // file didn't exist or something else went wrong?
            // try to move file locally then attach it...
            try 
            {
              // The copy keeps only the file name, so two attachments with the same name in
              // different folders collide, and File.Copy throws if the target already exists.
              attachmentFilename = Path.Combine(Environment.GetEnvironmentVariable("TEMP"), Path.GetFileName((string)paramfilenameAttachmentList[i]));
              File.Copy((string)paramfilenameAttachmentList[i], attachmentFilename);
              tempFiles.Add(attachmentFilename);
              useTempFile = true;
            }
            catch(Exception exLowLevel)
            {
                // The message reports the first (open) error, while the copy error is what gets
                // rethrown to the outer handler.
                WriteMessage("Add attachment failed: unable to copy attachment '" + paramfilenameAttachmentList[i] + " to temporary file '" + attachmentFilename + "': " + exHighLevel.Message);
                throw exLowLevel;
            }        
          }

          // add attachment to email
          if (attachmentFilename != null) 
            childMessage.Attachments.Add(new MailAttachment(attachmentFilename));          
        }
      }

      // send mail
      SmtpMail.SmtpServer = DEF_SMTPSERVER;
      // SmtpServer is static, so it applies to every sender in the process.
      SmtpMail.Send(childMessage);

     
      // remove temp attachments
      if (useTempFile) 
      {
        try 
        {
          for (int i=0; i< tempFiles.Count; i++)
          {
            attachmentFilename = (string)tempFiles[i];
            File.Delete(attachmentFilename);
          }
        }
        catch(Exception ex)
        {
          WriteMessage("Unable to copy attachment  to temporary file '" + attachmentFilename + "': " + ex.Message);
          // A failed cleanup still counts as a sent mail, only downgraded to a warning.
          exitCode = Constants.EXITCODE_WARNING;
        }
      }
    
      }
      catch(Exception ex)
      {
        WriteMessage("SMTP send failed: " + ex.Message);
        exitCode = Constants.EXITCODE_FAILURE;
      }
      
      return exitCode;
    }
  }
}
