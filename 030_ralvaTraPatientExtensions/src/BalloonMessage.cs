/*
 * Mutable holder grouping a localizable title and message with a task status and related task and
 * exam GUIDs.
 */
using System;
using Toolbox.Utils.Interfaces;

namespace ralvaTra.Patient.Extensions
{
	public class BalloonMessage
	{
		public LocalizableMessage Title { get; set; }

		public LocalizableMessage Message { get; set; }

		public TaskStatus TaskStatus { get; set; }

		public Guid TaskId { get; set; }

		public Guid ExamId { get; set; }
	}
}
