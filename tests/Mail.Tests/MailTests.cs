/*
 * Runs SendMail jobs and job-log mail settings through JobRunner against the shared SMTP fixture,
 * then reads the delivered messages back from it by recipient. SendMailJob builds a one-step job
 * with an optional attachment. Attachments decodes each Base64 part of a stored message so its
 * text can be compared with what was sent.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace BRABEVIO.Process.Tests
{
	/// <summary>The SendMail step and the job-log mails of a job and of a whole run</summary>
	public class MailTests : IClassFixture<SmtpServer>
	{
		/// <summary>
		/// One fixture instance serves every test of the class. Each test mails its own recipient
		/// addresses, so messages left by other tests never match.
		/// </summary>
		private readonly SmtpServer smtp;

		public MailTests(SmtpServer smtp)
		{
			this.smtp = smtp;
		}

		/// <summary>
		/// When attach is null, the AttachFileLocation attribute is left out entirely.
		/// </summary>
		private static string SendMailJob(string id, string server, string to, string attach)
		{
			return "<Job id='" + id + "'><Process id='Send'><Steps><Step id='SendMail' type='Process' programType='net' programName='SendMail'>" +
				"<Parameters SMTPServer='" + server + "' FromEmail='runner@localhost' ToEmail='" + to + "' Subject='Daily report' Body='See the attached file.'" +
				(attach == null ? "" : " AttachFileLocation='" + attach + "'") + " /></Step></Steps></Process></Job>";
		}

		/// <summary>The decoded text of all attachments</summary>
		private static string Attachments(string message)
		{
			string text = "";
			const string part = "Content-Transfer-Encoding: Base64\n\n";
			// Each part runs from just after the header's blank line up to the next boundary line,
			// which starts with "\n--". The search resumes from there, so each part is decoded
			// once and the texts are joined in order. A message with no Base64 part gives an empty
			// string.
			for (int start = message.IndexOf(part); start >= 0; start = message.IndexOf(part, start))
			{
				start += part.Length;
				text += Encoding.UTF8.GetString(Convert.FromBase64String(message.Substring(start, message.IndexOf("\n--", start) - start)));
			}
			return text;
		}

		[Fact]
		public void SendMailStepDeliversSubjectBodyAndAttachment()
		{
			using (InstallTree tree = new InstallTree())
			{
				string report = Path.Combine(tree.Root, "report.txt");
				File.WriteAllText(report, "report lines");
				// An unlocked attachment is sent in place: a same-named file left in TEMP is no obstacle.
				File.WriteAllText(Path.Combine(tree.Temp, "report.txt"), "left by an earlier run");
				tree.WriteJob("Mail", "<Jobs processFolder='Processes'>" + SendMailJob("Mail", "127.0.0.1", "step@localhost", report) + "</Jobs>");
				RunResult run = tree.Run("Mail");
				Assert.Contains("with return code 0", run.Output);
				Assert.Contains("SendMail Arguments are:", tree.JobLog("Mail"));
				Assert.Contains("Subject:     'Daily report'", tree.JobLog("Mail"));
				Assert.Contains("Attachment:  '" + report + "'", tree.JobLog("Mail"));

				// Assert.Single fails unless exactly one message went to this recipient, and it
				// returns that message.
				string message = Assert.Single(smtp.MessagesTo("step@localhost"));
				Assert.Contains("\nSubject: Daily report\n", message);
				Assert.Contains("\nSee the attached file.\n", message);
				Assert.Contains("filename=\"report.txt\"", message);
				// The message has only one attachment, so the joined text must equal the file's
				// content.
				Assert.Equal("report lines", Attachments(message));
			}
		}

		[Fact]
		public void SendMailStepFailsWhenTheServerRefusesTheConnection()
		{
			using (InstallTree tree = new InstallTree())
			{
				// Nothing listens on port 25 of this loopback address (the server is bound to 127.0.0.1).
				tree.WriteJob("Refused", "<Jobs processFolder='Processes'>" + SendMailJob("Refused", "127.0.0.2", "refused@localhost", null) + "</Jobs>");
				RunResult run = tree.Run("Refused");
				Assert.Contains("with return code 16", run.Output);
				Assert.Contains("SMTP send failed: Connection refused", tree.JobLog("Refused"));
			}
		}

		[Fact]
		public void JobLogsAreMailedPerJobAndCombinedForTheRun()
		{
			using (InstallTree tree = new InstallTree())
			{
				// The Jobs element asks for a combined log mail to run@localhost. Job A also asks
				// for its own mail to job@localhost, and B asks for none.
				tree.WriteJob("Logs", "<Jobs processFolder='Processes' smtpSendJobLog='true' smtpServer='localhost' smtpFrom='runner@localhost' smtpTo='run@localhost'>" +
					SendMailJob("A", "localhost", "a@localhost", null).Replace("<Job id='A'", "<Job id='A' smtpSendJobLog='true' smtpServer='localhost' smtpFrom='runner@localhost' smtpTo='job@localhost'") +
					SendMailJob("B", "localhost", "b@localhost", null) + "</Jobs>");
				RunResult run = tree.Run("Logs");
				Assert.Contains("Completed job B successfully", run.Output);
				// This is the name of A's log file, which A's mail must carry as its attachment
				// name.
				string logA = Path.GetFileName(Directory.GetFiles(Path.Combine(tree.Root, "LogFiles", "A"))[0]);
				Assert.Contains("Job log sent to 'job@localhost'.", tree.JobLog("A"));

				string job = Assert.Single(smtp.MessagesTo("job@localhost"));
				Assert.Contains("\nSubject: BRABEVIO Server job A running on " + Environment.MachineName + " completed successfully\n", job);
				Assert.Contains("filename=\"" + logA + "\"", job);
				Assert.Contains("Job A completed at", Attachments(job));
				// A's own mail holds only A's log, while the run mail holds both jobs' logs.
				Assert.DoesNotContain("Job B", Attachments(job));

				string combined = Assert.Single(smtp.MessagesTo("run@localhost"));
				Assert.Contains("\nSubject: BRABEVIO Server job processing on " + Environment.MachineName + " completed successfully\n", combined);
				Assert.Contains("Job A completed at", Attachments(combined));
				Assert.Contains("Job B completed at", Attachments(combined));
			}
		}
	}
}
