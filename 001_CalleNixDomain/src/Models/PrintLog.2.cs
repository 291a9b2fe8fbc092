/*
 * Describes the XML print log document: header fields, computer metadata, and lists of printers,
 * print jobs and users, with each list item written under its own element name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;

namespace CalleNix.Domain.Models
{
	public class PrintLog
	{
		public int Version { get; set; } = 9;
		public string EnterpriseKey { get; set; } = string.Empty;
		public virtual bool CreateQueues { get; set; } = false;
		public bool QueuesSync { get; set; } = false;
		public string ErrorResourceString { get; set; } = string.Empty;
		/// <summary>
		/// CreatedDate itself is not written to XML; the value goes through CreatedDateStr in a
		/// fixed invariant "yyyy/MM/dd HH:mm:ss" format, so the output does not depend on the
		/// machine's culture. When read back, text that does not parse as a date throws.
		/// </summary>
		[XmlIgnore]
		public DateTime CreatedDate { get; set; } = new();
		[XmlElement("CreatedDate")]
		public string CreatedDateStr
		{
			get => CreatedDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
			set => CreatedDate = DateTime.Parse(value, CultureInfo.InvariantCulture);
		}
		public string ProductName { get; set; } = string.Empty;
		public string ProductVersion { get; set; } = string.Empty;
		public int IsEmbedded { get; set; } = 0;

		public ComputerMetaDataLog ComputerMetaData { get; set; } = new();
		
		[XmlArray]
		[XmlArrayItem("Printer")]
		public List<PrinterLog> Printers { get; set; } = new();

		[XmlArray]
		[XmlArrayItem("PrintJob")]
		public List<PrintJobLog> PrintJobs { get; set; } = new();

		[XmlArray]
		[XmlArrayItem("User")]
		public List<UserLog> Users { get; set; } = new();
	}
}
