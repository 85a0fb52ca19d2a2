/*
 * Turns an XML job file into a JobItemCollection of jobs, processes, steps, defaults, parameters
 * and generated files. ParseJobFile is the entry point: it loads the file through a validating
 * reader, optionally against an XSD chosen from app settings, then ParseJobs finds the Jobs
 * element and descends through ParseJob, ParseProcess, ParseDefaults, ParseSteps and ParseStep,
 * which in turn calls ParseParameters and ParseGenerateExternalFile. Validation problems are
 * gathered by XmlValidationEventHandler into two instance fields and reported in one exception
 * only after the whole tree has been parsed. Attribute flags are read case-insensitively as
 * true/yes or false/no, each with its own default when absent.
 */
using System;
using System.Configuration;
using System.IO;
using System.Collections;
using System.Xml;
using System.Xml.Schema;
using System.Text;
using BRABEVIO.Process.Interfaces;

namespace BRABEVIO.Process.JobRunner
{
	public class JobFileParser
	{
		/// <summary>
		/// Messages from every validation event; nothing clears this list, so one parser instance
		/// keeps earlier files' errors when it is reused.
		/// </summary>
		private ArrayList validationErrorList = new ArrayList();
		/// <summary>
		/// Set false by the first validation event and never set back.
		/// </summary>
		private bool isXmlValid = true;

		public JobFileParser()
		{}

		#region Trace Methods
		/// <summary>
		/// Writes the information within jobListing to the trace log
		/// </summary>
		private void traceShowJobs(JobItemCollection jobItems)
		{
			// Prints the parsed tree as nested trace sections: each job, then its processes with
			// their defaults, steps and step parameters; job-level defaults and steps are not
			// printed.
			BRABEVIO.ProcessCommon.Trace.BRABEVIOTrace.SectionStart("JobParserResults");
			BRABEVIO.ProcessCommon.Trace.BRABEVIOTrace.WriteEntry( "Jobs ({0})", jobItems.Count );

			BRABEVIO.ProcessCommon.Trace.BRABEVIOTrace.WriteEntry("=====");

			// With no jobs the outer section is closed here; otherwise it is closed after the
			// loop.
			if (jobItems.Count==0)
			{
				BRABEVIO.ProcessCommon.Trace.BRABEVIOTrace.WriteEntry("There are no jobs.");
				BRABEVIO.ProcessCommon.Trace.BRABEVIOTrace.SectionEnd("JobParserResults");
			}
			else
			{
				foreach (JobItem j in jobItems)
				{
					BRABEVIO.ProcessCommon.Trace.BRABEVIOTrace.SectionStart("Jobs");
					BRABEVIO.ProcessCommon.Trace.BRABEVIOTrace.WriteEntry("Job '"+j.Name+"'");
					BRABEVIO.ProcessCommon.Trace.BRABEVIOTrace.WriteEntry("Description:    '{0}'",j.Description );
					BRABEVIO.ProcessCommon.Trace.BRABEVIOTrace.WriteEntry("Data Source Id: '{0}'", j.DataSourceId );
					BRABEVIO.ProcessCommon.Trace.BRABEVIOTrace.WriteEntry("Priority:       '{0}'", j.ProcessPriorityClass );
					BRABEVIO.ProcessCommon.Trace.BRABEVIOTrace.SectionEnd("Jobs");

					BRABEVIO.ProcessCommon.Trace.BRABEVIOTrace.SectionStart("Processes");
					BRABEVIO.ProcessCommon.Trace.BRABEVIOTrace.WriteEntry("Processes ({0}", j.ProcessItems.Count );
					if (j.ProcessItems.Count==0)
					{
						BRABEVIO.ProcessCommon.Trace.BRABEVIOTrace.WriteEntry("None");
					}
					foreach (ProcessItem pi in j.ProcessItems)
					{
						BRABEVIO.ProcessCommon.Trace.BRABEVIOTrace.WriteEntry("Id:          '"+pi.Name+"'");
						BRABEVIO.ProcessCommon.Trace.BRABEVIOTrace.WriteEntry("Description: '"+pi.Description+"'");
						BRABEVIO.ProcessCommon.Trace.BRABEVIOTrace.WriteEntry("Active:      {0}", pi.Active );
						BRABEVIO.ProcessCommon.Trace.BRABEVIOTrace.WriteEntry("Priority:    '"+pi.ProcessPriorityClass+"'");
						BRABEVIO.ProcessCommon.Trace.BRABEVIOTrace.WriteEntry("Defaults");
						BRABEVIO.ProcessCommon.Trace.BRABEVIOTrace.SectionStart("Defaults");
						if (pi.DefaultItems.Count==0)
						{
							BRABEVIO.ProcessCommon.Trace.BRABEVIOTrace.WriteEntry("None");
						}
						foreach (DefaultItem pdi in pi.DefaultItems)
						{
							BRABEVIO.ProcessCommon.Trace.BRABEVIOTrace.WriteEntry("'"+pdi.ProgramName+"."+pdi.Name+"'='"+pdi.Value+"'");
						}
						BRABEVIO.ProcessCommon.Trace.BRABEVIOTrace.SectionEnd("Defaults");
						BRABEVIO.ProcessCommon.Trace.BRABEVIOTrace.SectionStart("Process Steps");
						if (pi.StepItems.Count==0)
						{
							BRABEVIO.ProcessCommon.Trace.BRABEVIOTrace.WriteEntry("None");
						}
						foreach (JobStepItem pjsi in pi.StepItems)
						{
							BRABEVIO.ProcessCommon.Trace.BRABEVIOTrace.WriteEntry("Id:          '"+pjsi.Name+"'");
							BRABEVIO.ProcessCommon.Trace.BRABEVIOTrace.WriteEntry("Description: '"+pjsi.Description+"'");
							BRABEVIO.ProcessCommon.Trace.BRABEVIOTrace.WriteEntry("Active:      {0}", pjsi.Active );
							BRABEVIO.ProcessCommon.Trace.BRABEVIOTrace.WriteEntry("Type       : "+pjsi.StepType);
							BRABEVIO.ProcessCommon.Trace.BRABEVIOTrace.WriteEntry("ProgramName: '"+pjsi.ProgramName+"'");
							BRABEVIO.ProcessCommon.Trace.BRABEVIOTrace.WriteEntry("ProgramType: '"+pjsi.ProgramType+"'");
							BRABEVIO.ProcessCommon.Trace.BRABEVIOTrace.WriteEntry("Priority:    '"+pjsi.ProcessPriorityClass+"'");
							BRABEVIO.ProcessCommon.Trace.BRABEVIOTrace.SectionStart("Parameters");
							if (pjsi.Parameters.Count==0)
							{
								BRABEVIO.ProcessCommon.Trace.BRABEVIOTrace.WriteEntry("None");
							}
							else
							{
								// Each entry in Parameters is enumerated as a dictionary and
								// printed as key=value lines.
								foreach (System.Collections.IDictionary pjsiParameters in pjsi.Parameters)
								{
									System.Collections.IDictionaryEnumerator pjsipEnum = pjsiParameters.GetEnumerator();
									while (pjsipEnum.MoveNext())
									{
										BRABEVIO.ProcessCommon.Trace.BRABEVIOTrace.WriteEntry(pjsipEnum.Key.ToString()+"="+pjsipEnum.Value.ToString());
									}
								}
							}
							BRABEVIO.ProcessCommon.Trace.BRABEVIOTrace.SectionEnd("Parameters");
						}
						BRABEVIO.ProcessCommon.Trace.BRABEVIOTrace.SectionEnd("Process Steps");
					}
					BRABEVIO.ProcessCommon.Trace.BRABEVIOTrace.SectionEnd("Processes");
				}
				BRABEVIO.ProcessCommon.Trace.BRABEVIOTrace.SectionEnd("JobParserResults");
			}
		}
		#endregion //Trace Methods
		
		#region Xml Helper Methods
		private string GetAttributeValue(XmlAttribute xmlAttr)
		{
			// A missing attribute comes back as an empty string rather than null, so callers can
			// call ToLower or Length directly and an absent attribute falls to whatever branch an
			// unmatched value takes.
			if (xmlAttr == null)
				return "";
			
			return xmlAttr.Value;
		}
		#endregion


		#region Recursive Parse Methods
		/// <summary>
		/// Selects all "Job" nodes for processing
		/// </summary>
		/// <param name="xmlNodes">The list of xml nodes returned from a previous XPath query.</param>
		/// <returns>A collection of jobs</returns>
		private JobItemCollection ParseJobs(System.Xml.XmlNodeList xmlNodes)
		{
			JobItemCollection jobList = new JobItemCollection();

			XmlNode jobs = null;
			// Only the first top-level node named exactly Jobs is used; the XML declaration and
			// comments carry other names, and a document without it yields an empty collection.
			foreach (XmlNode xn in xmlNodes)
			{
				if (xn.Name=="Jobs")
				{
					jobs = xn;
					break;
				}
			}
			if (jobs!=null)
			{
				// processFolder is copied only when non-empty, leaving the collection's own
				// default otherwise; the SMTP strings are copied even when empty.
				string processFolder = GetAttributeValue(jobs.Attributes["processFolder"]);
				if (processFolder!=null && processFolder.Length>0)
					jobList.ProcessFolderPath = processFolder;
				jobList.SmtpServer = GetAttributeValue(jobs.Attributes["smtpServer"]);
				jobList.SmtpFrom = GetAttributeValue(jobs.Attributes["smtpFrom"]);
				jobList.SmtpTo = GetAttributeValue(jobs.Attributes["smtpTo"]);
				jobList.SmtpSendJobLog = ExtendedBool.NotSet;
				// Tri-state: absent stays NotSet, true or yes in any case gives True, and any
				// other text, such as 1, gives False.
				string smtpSendJobLog = GetAttributeValue(jobs.Attributes["smtpSendJobLog"]);
				if (smtpSendJobLog!=null && smtpSendJobLog.Length>0)
				{
					if (smtpSendJobLog.ToLower()=="true" || smtpSendJobLog.ToLower()=="yes")
						jobList.SmtpSendJobLog = ExtendedBool.True;
					else
						jobList.SmtpSendJobLog = ExtendedBool.False;
				}

				// Every element child of Jobs becomes a JobItem; comments and other nodes are
				// skipped.
				foreach (XmlNode xn in jobs)
				{
					if (xn.NodeType != XmlNodeType.Element)
						continue;
					JobItem ji = new JobItem();
					ParseJob( xn, ji);
					jobList.Add(ji);
				}
			}
			return jobList;
		}


		private void ParseJob(XmlNode jobNode, JobItem job)
		{
			// Missing id, description and other text attributes become empty strings.
			job.Name = GetAttributeValue(jobNode.Attributes["id"]);
			job.Description = GetAttributeValue(jobNode.Attributes["description"]);
			job.DataSourceId = GetAttributeValue(jobNode.Attributes["dataSourceId"]);
			job.SmtpServer = GetAttributeValue(jobNode.Attributes["smtpServer"]);
			job.SmtpFrom = GetAttributeValue(jobNode.Attributes["smtpFrom"]);
			job.SmtpTo = GetAttributeValue(jobNode.Attributes["smtpTo"]);
			job.Active = true;
			// Active unless the value is false or no, so active="0" still leaves the job active.
			string active = GetAttributeValue(jobNode.Attributes["active"]);
			if (active.ToLower()=="false" || active.ToLower()=="no")
			{
				job.Active=false;
			}
			string processFolder = GetAttributeValue(jobNode.Attributes["processFolder"]);
			if (processFolder!=null && processFolder.Length>0)
				job.ProcessFolderPath = processFolder;
			// Unlike smtpSendJobLog, any non-empty value other than false or no gives True here,
			// so "1" means True; only an absent attribute leaves NotSet.
			job.JobLogShowStepOutput = ExtendedBool.NotSet;
			string jobLogShowStepOutput = GetAttributeValue(jobNode.Attributes["joblogShowStepOutput"]);
			if (jobLogShowStepOutput.Length>0)
			{
				if (jobLogShowStepOutput.ToLower()=="false" || jobLogShowStepOutput.ToLower()=="no")
					job.JobLogShowStepOutput = ExtendedBool.False;
				else
					job.JobLogShowStepOutput = ExtendedBool.True;
			}
			job.JobLogShowStepParameters = ExtendedBool.NotSet;
			string jobLogShowStepParameters =GetAttributeValue(jobNode.Attributes["joblogShowStepParameters"]);
			if (jobLogShowStepParameters.Length>0)
			{
				if (jobLogShowStepParameters.ToLower()=="false" || jobLogShowStepParameters.ToLower()=="no")
					job.JobLogShowStepParameters = ExtendedBool.False;
				else
					job.JobLogShowStepParameters = ExtendedBool.True;
			}
			// Database logging is off unless true or yes; text-file logging below is on unless
			// false or no; XML-file logging is off unless true or yes.
			job.JobLogWriteToDB = false;
			string jobLogWriteToDB = GetAttributeValue(jobNode.Attributes["joblogWriteToDB"]);
			if (jobLogWriteToDB.ToLower()=="true" || jobLogWriteToDB.ToLower()=="yes")
			{
				job.JobLogWriteToDB=true;
			}
			job.JobLogWriteToTextFile = true;
			string jobLogWriteToTextFile = GetAttributeValue(jobNode.Attributes["joblogWriteToTextFile"]);
			if (jobLogWriteToTextFile.ToLower()=="false" || jobLogWriteToTextFile.ToLower()=="no")
			{
				job.JobLogWriteToTextFile=false;
			}
			job.JobLogWriteToXMLFile = false;
			string jobLogWriteToXMLFile = GetAttributeValue(jobNode.Attributes["joblogWriteToXMLFile"]);
			if (jobLogWriteToXMLFile.ToLower()=="true" || jobLogWriteToXMLFile.ToLower()=="yes")
			{
				job.JobLogWriteToXMLFile=true;
			}
			job.SmtpSendJobLog = ExtendedBool.NotSet;
			string smtpSendJobLog = GetAttributeValue(jobNode.Attributes["smtpSendJobLog"]);
			if (smtpSendJobLog!=null && smtpSendJobLog.Length>0)
			{
				if (smtpSendJobLog.ToLower()=="true" || smtpSendJobLog.ToLower()=="yes")
					job.SmtpSendJobLog = ExtendedBool.True;
				else
					job.SmtpSendJobLog = ExtendedBool.False;
			}
			job.ProcessPriorityClass = GetAttributeValue(jobNode.Attributes["processPriorityClass"]);
			// Stopping on a failed process needs an explicit true or yes.
			job.StopOnProcessFailure = false;
			string stopOnProcessFailure = GetAttributeValue(jobNode.Attributes["stopOnProcessFailure"]);
			if (stopOnProcessFailure.ToLower()=="true" || stopOnProcessFailure.ToLower()=="yes")
			{
				job.StopOnProcessFailure=true;
			}


			if (jobNode.HasChildNodes)
			{
				// Children are matched by exact, case-sensitive name: every Defaults and Steps
				// child appends to the job's own lists, each Process becomes a ProcessItem, and
				// anything else is ignored.
				foreach (XmlNode xn in jobNode.ChildNodes)
				{
					if (xn.Name=="Defaults")
					{
						ParseDefaults(xn, job.DefaultItems);
					}
					else if (xn.Name=="Steps")
					{
						ParseSteps(xn, job.StepItems);
					}
					else if (xn.Name=="Process")
					{
						ParseProcess(xn, job);
					}
				}
			}
		}

		private void ParseDefaults(XmlNode defaultsNode, DefaultItemCollection defaultList)
		{
			// Attributes on the Defaults element itself become defaults with a null program name,
			// e.g. <Defaults a="1"/> adds (null, a, 1).
			foreach (XmlAttribute xAttr in defaultsNode.Attributes)
			{
				defaultList.Add(new DefaultItem(null,xAttr.Name,xAttr.Value));
			}

			if (defaultsNode.HasChildNodes)
			{
				foreach (XmlNode xn in defaultsNode.ChildNodes)
				{
					string programName = null;
					string parameterName = null;
					string val = null;
					// Every attribute other than programName on a child adds one default, e.g.
					// programName="A" x="1" y="2" adds A.x=1 and A.y=2, in any attribute order.
					if (xn.Attributes!=null)
					{
						// Without a programName attribute the child's defaults carry a null
						// program name.
						if (xn.Attributes["programName"]!=null)
							programName = xn.Attributes["programName"].Value;
						foreach (XmlAttribute xAttr in xn.Attributes)
						{
							if (xAttr.Name!="programName")
							{
								parameterName = xAttr.Name;
								val = xAttr.Value;
								defaultList.Add(new DefaultItem(programName,parameterName,val));
							}
						}
					}
				}
			}
		}

		private void ParseGenerateExternalFile(XmlNode externalFileNode, ExternalFileGeneratorCollection externalFiles )
		{
			// overwrite starts true and only false or no clears it, so an absent attribute allows
			// overwriting.
			bool overwrite = true;
			string overwriteRaw = GetAttributeValue(externalFileNode.Attributes["overwrite"]);
			if (overwriteRaw==null || overwriteRaw.ToLower()=="false" || overwriteRaw.ToLower()=="no")
				overwrite = false;

			bool remove = false;
			// autoRemove needs true or yes; when absent the file is kept.
			string removeRaw = GetAttributeValue(externalFileNode.Attributes["autoRemove"]);
			if (removeRaw==null || removeRaw.ToLower()=="true" || removeRaw.ToLower()=="yes")
				remove = true;

			bool createpath = true;
			string createpathRaw = GetAttributeValue(externalFileNode.Attributes["createPath"]);
			// createPath likewise stays true unless false or no.
			if (createpathRaw==null || createpathRaw.ToLower()=="false" || createpathRaw.ToLower()=="no")
				createpath = false;

			externalFiles.Add(
				new ExternalFileGenerator(
				GetAttributeValue(externalFileNode.Attributes["filename"]),
				overwrite,
				createpath,
				remove,
				externalFileNode.InnerText.Trim()
				)
				);
		}



		private void ParseParameters(XmlNode parametersNode, ParameterItems parameters)
		{
			ParameterItem parameter;

			// Attributes on the Parameters element itself form one set, added only when it has at
			// least one attribute.
			if (parametersNode.Attributes!=null)
			{
				parameter = new ParameterItem();
				foreach (XmlAttribute xAttr in parametersNode.Attributes)
				{
					parameter.Add(xAttr.Name, xAttr.Value);
				}
				if (parameter.Count>0)
				{
					parameters.Add(parameter);
				}
			}

			if (parametersNode.HasChildNodes)
			{
				foreach (XmlNode xn in parametersNode.ChildNodes)
				{
					// Each child with attributes forms its own set, passed to Add with a second
					// argument of true; comment and text children have no attributes and are
					// skipped, as are elements without attributes.
					if (xn.Attributes!=null)
					{
						parameter = new ParameterItem();
						foreach (XmlAttribute xAttr in xn.Attributes)
						{
							parameter.Add(xAttr.Name, xAttr.Value);
						}
						if (parameter.Count>0)
						{
							parameters.Add(parameter,true);
						}
					}
				}
			}
		}


		/// <summary>
		/// Builds one ProcessItem from a Process element and appends it to the job's ProcessItems;
		/// nested Process elements are not read.
		/// </summary>
		private void ParseProcess(XmlNode processNode, JobItem job)
		{
			ProcessItem process = new ProcessItem();
			process.Name = GetAttributeValue(processNode.Attributes["id"]);
			process.Description = GetAttributeValue(processNode.Attributes["description"]);
			job.ProcessItems.Add(process);
			process.Active=true;
			// As with jobs, only false or no deactivate; a missing attribute leaves the process
			// active.
			string active = GetAttributeValue(processNode.Attributes["active"]);
			if (active==null || active.ToLower()=="false" || active.ToLower()=="no")
			{
				process.Active=false;
			}
			process.BuildProcessFolder=true;
			// The process folder is built unless buildProcessFolder is false or no.
			string buildPath = GetAttributeValue(processNode.Attributes["buildProcessFolder"]);
			if (buildPath==null || buildPath.ToLower()=="false" || buildPath.ToLower()=="no")
			{
				process.BuildProcessFolder=false;
			}
			process.ProcessPriorityClass = GetAttributeValue(processNode.Attributes["processPriorityClass"]);
			// Same three-state reading as on the job: absent is NotSet, false or no is False,
			// anything else True.
			process.JobLogShowStepOutput = ExtendedBool.NotSet;
			string jobLogShowStepOutput = GetAttributeValue(processNode.Attributes["joblogShowStepOutput"]);
			if (jobLogShowStepOutput.Length>0)
			{
				if (jobLogShowStepOutput.ToLower()=="false" || jobLogShowStepOutput.ToLower()=="no")
					process.JobLogShowStepOutput = ExtendedBool.False;
				else
					process.JobLogShowStepOutput = ExtendedBool.True;
			}
			process.JobLogShowStepParameters = ExtendedBool.NotSet;
			string jobLogShowStepParameters = GetAttributeValue(processNode.Attributes["joblogShowStepParameters"]);
			if (jobLogShowStepParameters.Length>0)
			{
				if (jobLogShowStepParameters.ToLower()=="false" || jobLogShowStepParameters.ToLower()=="no")
					process.JobLogShowStepParameters = ExtendedBool.False;
				else
					process.JobLogShowStepParameters = ExtendedBool.True;
			}
			if (processNode.HasChildNodes)
			{
				// Only Defaults and Steps children are read here, matched case-sensitively; other
				// children are ignored.
				foreach (XmlNode xn in processNode.ChildNodes)
				{
					if (xn.Name=="Defaults")
					{
						ParseDefaults(xn, process.DefaultItems);
					}
					else if (xn.Name=="Steps")
					{
						ParseSteps(xn, process.StepItems);
					}
				}
			}

		}


		private void ParseSteps(XmlNode stepsNode, JobStepItemCollection jobSteps)
		{
			if (stepsNode.HasChildNodes)
			{
				foreach (XmlNode xn in stepsNode.ChildNodes)
				{
					// Comments and other non-element nodes are no steps.
					if (xn.NodeType != XmlNodeType.Element)
						continue;
					// Both attributes read as empty strings when absent, so such steps take the
					// ordinary branch.
					string programName = GetAttributeValue(xn.Attributes["programName"]);
					string programType = GetAttributeValue(xn.Attributes["programType"]);

					// A step with programName SingleProcessStep and programType COM, in any case,
					// is not added itself; when active it is replaced by three PROCESS steps, and
					// when inactive nothing is added.
					if (programName!=null &&
						programName.ToLower()=="singleprocessstep" &&
						programType!=null &&
						programType.ToLower()=="com")
					{
						JobStepItem jsi = new JobStepItem();
						ParseStep(xn, jsi);

						if (jsi.Active)
						{
							// Generated steps are added in fixed order BRABEVIOAcct, BRABEVIOSort,
							// BRABEVIOBill; names get a prefix, e.g. step "S1" gives
							// "CIMSACCT_S1".
							JobStepItem jsiAcct = new JobStepItem();
							jsiAcct.Name = "CIMSACCT_"+jsi.Name;
							jsiAcct.Description = "BRABEVIOAcct step for "+jsi.Description;
							jsiAcct.Active = true;
							jsiAcct.ProcessPriorityClass = jsi.ProcessPriorityClass;
							jsiAcct.StepType = JobStepItem.JobStepType.PROCESS;
							// The generated steps keep programType as written, e.g. COM stays COM,
							// whereas ParseStep lowercases it; they receive the priority but none
							// of the original step's parameters or external files.
							jsiAcct.ProgramType = programType;
							jsiAcct.ProgramName = "BRABEVIOAcct";
							jobSteps.Add(jsiAcct);

							JobStepItem jsiSort = new JobStepItem();
							jsiSort.Name = "CIMSSORT_"+jsi.Name;
							jsiSort.Description = "BRABEVIOSort step for "+jsi.Description;
							jsiSort.Active = true;
							jsiSort.ProcessPriorityClass = jsi.ProcessPriorityClass;
							jsiSort.StepType = JobStepItem.JobStepType.PROCESS;
							jsiSort.ProgramType = programType;
							jsiSort.ProgramName = "BRABEVIOSort";
							jobSteps.Add(jsiSort);

							JobStepItem jsiBill = new JobStepItem();
							jsiBill.Name = "CIMSBILL_"+jsi.Name;
							jsiBill.Description = "BRABEVIOBill step for "+jsi.Description;
							jsiBill.Active = true;
							jsiBill.ProcessPriorityClass = jsi.ProcessPriorityClass;
							jsiBill.StepType = JobStepItem.JobStepType.PROCESS;
							jsiBill.ProgramType = programType;
							jsiBill.ProgramName = "BRABEVIOBill";
							jobSteps.Add(jsiBill);
						}

					}
					else
					{
						// Every other element becomes one step, added whether active or not.
						JobStepItem jsi = new JobStepItem();
						ParseStep(xn, jsi);
						jobSteps.Add(jsi);
					}
				}
			}
		}

		/// <summary>
		/// Fills one JobStepItem from a step element; it throws on any child other than parameters,
		/// generateExternalFile or a comment.
		/// </summary>
		private void ParseStep(XmlNode stepNode, JobStepItem jobStep)
		{
			jobStep.Name = GetAttributeValue(stepNode.Attributes["id"]);
			jobStep.Description = GetAttributeValue(stepNode.Attributes["description"]);
			jobStep.Active=true;
			string active = GetAttributeValue(stepNode.Attributes["active"]);
			// Only false or no deactivate the step.
			if (active.ToLower()=="false" || active.ToLower()=="no")
			{
				jobStep.Active=false;
			}
			jobStep.ProcessPriorityClass = GetAttributeValue(stepNode.Attributes["processPriorityClass"]);
			jobStep.JobLogShowStepOutput = ExtendedBool.NotSet;
			string jobLogShowStepOutput = GetAttributeValue(stepNode.Attributes["joblogShowStepOutput"]);
			if (jobLogShowStepOutput.Length>0)
			{
				if (jobLogShowStepOutput.ToLower()=="false" || jobLogShowStepOutput.ToLower()=="no")
					jobStep.JobLogShowStepOutput = ExtendedBool.False;
				else
					jobStep.JobLogShowStepOutput = ExtendedBool.True;
			}
			jobStep.JobLogShowStepParameters = ExtendedBool.NotSet;
			string jobLogShowStepParameters = GetAttributeValue(stepNode.Attributes["joblogShowStepParameters"]);
			if (jobLogShowStepParameters.Length>0)
			{
				if (jobLogShowStepParameters.ToLower()=="false" || jobLogShowStepParameters.ToLower()=="no")
					jobStep.JobLogShowStepParameters = ExtendedBool.False;
				else
					jobStep.JobLogShowStepParameters = ExtendedBool.True;
			}
			// A missing type comes back empty and so gives PROCESS; only converttocsr, in any
			// case, gives CONVERTTOCSR.
			string type = GetAttributeValue(stepNode.Attributes["type"]);
			if (type==null || type.ToLower()=="converttocsr")
			{
				jobStep.StepType = JobStepItem.JobStepType.CONVERTTOCSR;
			}
			else
			{
				jobStep.StepType = JobStepItem.JobStepType.PROCESS;
			}
			string programType = GetAttributeValue(stepNode.Attributes["programType"]);
			// A missing programType gives net.
			if (programType==null || programType.Length==0)
				jobStep.ProgramType="net";
			else
				jobStep.ProgramType = programType.ToLower();
			// programName is kept as written, unlike programType.
			jobStep.ProgramName = GetAttributeValue(stepNode.Attributes["programName"]);

			if (stepNode.HasChildNodes)
			{
				foreach (XmlNode xn in stepNode.ChildNodes)
				{
					// Child names here match case-insensitively, unlike the job and process
					// levels; a parameters child may appear more than once and each one appends.
					if (xn.Name.ToLower()=="parameters")
					{
						ParseParameters(xn, jobStep.Parameters);
					}
					else if (xn.Name.ToLower()=="generateexternalfile")
					{
						ParseGenerateExternalFile(xn, jobStep.ExternalFiles);
					}
					else if (xn.NodeType != XmlNodeType.Comment)
					{
						// Any other child node except a comment aborts the whole parse.
						throw new Exception("Unexpected step subnode: "+xn.Name);
					}
				}

			}

		}
		#endregion //Recursive Parse Methods
		#region Public Methods
		/// <summary>
		/// Registered on the validating reader; every event, warning or error alike, marks the file
		/// invalid and keeps its message, and with a handler attached loading continues so all
		/// problems are collected.
		/// </summary>
		public void XmlValidationEventHandler(object sender, ValidationEventArgs args )
		{
			this.isXmlValid = false;
			this.validationErrorList.Add(args.Message);
		}

		/// <summary>
		/// Calls all the procedures necessary to read the job file, check it for validity
		/// and load the internal job items
		/// </summary>
		/// <param name="jobFilename">Full path to an XML Job File that contains the current job definition.</param>
		/// <returns>A collection of jobs</returns>
		public JobItemCollection ParseJobFile( string jobFilename)
		{
			JobItemCollection jobList=null;
			string schemaFilename = null;

			BRABEVIO.ProcessCommon.Trace.BRABEVIOTrace.SectionStart("Parse Job File");
			// A missing file is logged and raised before any reader is opened.
			if (!File.Exists(jobFilename ))
			{
				BRABEVIO.ProcessCommon.Trace.BRABEVIOTrace.WriteEntry("Unable to locate job file '{0}'",jobFilename);
				throw new FileNotFoundException("Unable to locate job file '"+jobFilename+"'", jobFilename );
			}
			// First create a XmlValidatingReader to scan the job file reading the
			// node elements. This reader is connected to the main xml document 
			// reader for validation
			XmlValidatingReader xvr = new XmlValidatingReader( new XmlTextReader(jobFilename));
			// Load the XSD file that represents the rules to which this file should conform
			// Read the application configuration file looking for an override for the XSD Filename
			string xmlValidate = ConfigurationSettings.AppSettings["XMLValidate"];
			// Validation is on unless the XMLValidate setting is false or no, in any case; an
			// absent setting keeps it on.
			if (xmlValidate!=null)
			{
				if (xmlValidate.ToLower()=="false" || xmlValidate.ToLower()=="no")
				{
					xvr.ValidationType = ValidationType.None;
				}
			}
			if (xvr.ValidationType!=ValidationType.None)
			{
				// XSDFileName overrides the schema path; when absent or empty the schema is taken
				// from the install location's JobLibrary folder.
				schemaFilename = ConfigurationSettings.AppSettings["XSDFileName"];
				if (schemaFilename==null || schemaFilename.Length==0)
				{
					schemaFilename = Path.Combine( BRABEVIO.ProcessCommon.BRABEVIOInfo.Admin.InstallLocation, "Process Engine\\JobLibrary\\BRABEVIOJobs.xsd" );			
				}
				// A null namespace takes the target namespace declared inside the schema file.
				xvr.Schemas.Add(null,schemaFilename);
				xvr.ValidationType = ValidationType.Schema;
				// The handler must be attached before Load reads the document; without it the
				// first validation error would throw instead of being collected.
				xvr.ValidationEventHandler += new ValidationEventHandler(XmlValidationEventHandler);
			}
			// Create the Xml document to receive the values from
			// the reader - the document implements the Validation object model
			// (i.e., Xml Document Object Model Schema Extensions (DOMSE))
			XmlDocument jobDoc = new XmlDocument();
			try
			{
				// Load drives the whole read, firing validation events as it goes; a file that is
				// not well-formed still throws here.
				jobDoc.Load(xvr);
			}
			finally
			{
				// Closing the validating reader also closes the job file.
				xvr.Close();
			}

			// The tree is parsed before validity is checked, so an exception from the parse
			// methods surfaces ahead of the collected validation report.
			jobList = ParseJobs(jobDoc.ChildNodes);
			if (isXmlValid == false)
			{
				BRABEVIO.ProcessCommon.Trace.BRABEVIOTrace.WriteEntry("XML Validation failed with "+this.validationErrorList.Count.ToString()+" errors:");
				foreach (string err in this.validationErrorList)
				{
					BRABEVIO.ProcessCommon.Trace.BRABEVIOTrace.WriteEntry(err);
				}
				// The message names the job and schema files and lists each error on its own
				// tab-indented line.
				StringBuilder sb = new StringBuilder();
				sb.Append("Failed to validate job file '");
				sb.Append(jobFilename);
				sb.Append("' against schema file '");
				sb.Append(schemaFilename);
				sb.Append("':\n");
				foreach (string err in this.validationErrorList)
				{
					sb.Append("\t"+err+"\n");
				}
				throw new Exception(sb.ToString());
			}

			// The trace section is closed only on success; the exception paths above return
			// without closing it.
			BRABEVIO.ProcessCommon.Trace.BRABEVIOTrace.SectionEnd("Parse Job File");
			return jobList;
		}
		#endregion

	}
}
