/*
 * Drives the tree-view job logger through one job that holds a nested step section, then reloads
 * the saved XML to check its shape. The Job section opened with name Nightly is expected as a
 * folder titled "Job Nightly", and each entry as a leaf titled by its formatted message.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Xml;
using BRABEVIO.ProcessCommon.JobLogger;
using Xunit;
using MessageType = BRABEVIO.Process.Interfaces.JobLoggerSupport.MessageType;

namespace BRABEVIO.Process.JobRunnerRules.Tests
{
	/// <summary>The tree-view job logger, through its own calls</summary>
	public class JobLoggerXMLTreeViewTests
	{
		[Fact]
		public void SectionsAndEntriesAreSavedAsNestedNodes()
		{
			string file = Path.Combine(Path.GetTempPath(), "treeview-" + Guid.NewGuid().ToString("N") + ".xml");
			try
			{
				JobLoggerXMLTreeView log = new JobLoggerXMLTreeView();
				log.Open(file);
				log.SectionStart("Job", new NameValueCollection() { { "name", "Nightly" } });
				log.WriteEntry(MessageType.Information, "Job {0} started", "Nightly");
				log.SectionStart("Step", null);
				// The message holds XML special characters, and the assertion below expects them
				// back unchanged from the leaf's title.
				log.WriteEntry(MessageType.Error, "a < b & c");
				log.SectionEnd("Step");
				log.WriteEntry(MessageType.Information, "Job ended");
				log.SectionEnd("Job");
				// Close is called before the file is loaded, so the assertions read the tree as
				// the logger saved it.
				log.Close();

				XmlDocument doc = new XmlDocument();
				doc.Load(file);
				XmlNode job = doc.SelectSingleNode("/treeview/folder");
				Assert.Equal("Job Nightly", job.Attributes["title"].Value);
				// The three children are the "started" leaf, the Step folder and the "Job ended"
				// leaf, in that order; leaf[1] and LastChild rely on that order.
				Assert.Equal(3, job.ChildNodes.Count);
				Assert.Equal("Job Nightly started", job.SelectSingleNode("leaf[1]/@title").Value);
				Assert.Equal("Step", job.SelectSingleNode("folder/@title").Value);
				Assert.Equal("a < b & c", job.SelectSingleNode("folder/leaf/@title").Value);
				Assert.Equal("Job ended", job.LastChild.Attributes["title"].Value);
			}
			finally
			{
				// The finally block deletes the temporary file even when an assertion fails.
				File.Delete(file);
			}
		}
	}
}
