using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;

namespace ralvaTra.Patient.Reports.Parser
{
	/// <summary>
	/// Helpers that swap marked InlineField runs for inline editors and back, working on the
	/// FlowDocument in place.
	/// </summary>
	public static class FreeTextHelper
	{
		/// <summary>
		/// Copies each field's value type name from the matching report field; fields with no
		/// matching ReportFieldId keep their current ValueType.
		/// </summary>
		public static void AddValueTypes(FlowDocument flowdoc, Data.ReportField[] reportFields)
		{
			DocumentParser parser = new DocumentParser();
			
			IList<InlineField> lstInlineULs = parser.Walk<InlineField>(flowdoc);
			for (int index = 0; index < lstInlineULs.Count; index++)
			{
				InlineField inl = lstInlineULs[index];
				var col = reportFields.FirstOrDefault(u => u.ReportFieldId == inl.FieldName);
				if (col != null)
				{
					// _AddExtraFieldTextBox compares this string with "TypeBool", so the name
					// stored here decides checkbox versus text box.
					inl.ValueType = col.ReportValueType.Name.ToString();
				}
			}
		}

		/// <summary>
		/// Replaces free-text and calculator fields with editor controls; call AddValueTypes first
		/// so boolean fields can become checkboxes.
		/// </summary>
		public static void FieldToRichTextBox(FlowDocument flowdoc)
		{
			try
			{
				DocumentParser parser = new DocumentParser();
				var lstUC = new List<InlineUIContainer>(); // insert the custom controls
				parser.Tag2 = lstUC;
				var lstIL = new List<InlineField>();       // collect the removed runs
				parser.Tag = lstIL;
				parser.VisualVisited += parser_FindFreeFields;
				// Replacement happens after the walk, not in the handler, so the inline
				// collections are not changed while the parser walks them.
				parser.Walk<InlineField>(flowdoc);

				// reinsert at original position with custom control instead of InlineField run
				for (int i = 0; i < lstUC.Count(); i++)
				{

					// The two lists are filled pairwise in the handler, so index i in both refers
					// to the same field.
					var il = lstIL[i];
					var uc = lstUC[i];

					// Only fields hosted directly in a Paragraph are replaced; others stay as
					// plain runs.
					if (il.Parent is Paragraph para)
					{
						// Insert before removing so the editor takes the field's exact position.
						para.Inlines.InsertBefore(il, uc);
						para.Inlines.Remove(il);
					}
				}
			}
			catch (System.Exception)
			{
				throw;
			}
        }

		/// <summary>
		/// Walk callback: queues a new container and the field it replaces, both lists in the same
		/// order.
		/// </summary>
		static void parser_FindFreeFields(object sender, object visitedObject, bool start)
		{
			try
			{
				DocumentParser parser = sender as DocumentParser;
				if (parser == null)
				{
					return;
				}
				if (visitedObject is InlineField)
				{
					var il = visitedObject as InlineField;
					
					/* Add extra field type to convert to control. 
					 * Above listed method: FieldToRichTextBox()
					 */
					if (il.CalculationAgent == "FreeTextField")
					{
						var uc = new InlineUIContainer();
						_AddRichTextBox(il, uc);

                        (parser.Tag2 as List<InlineUIContainer>).Add(uc);
						(parser.Tag as List<InlineField>).Add(il);
                    }
					else if (il.CalculationAgent == "CustomCalculator" || il.CalculationAgent == "QuestionnaireCalculator")
					{
						var uc = new InlineUIContainer();
						_AddExtraFieldTextBox(il, uc);

                        (parser.Tag2 as List<InlineUIContainer>).Add(uc);
                        (parser.Tag as List<InlineField>).Add(il);
                    }
				}
            }
			catch (System.Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Builds a spell-checked rich text editor holding a copy of the field.
		/// </summary>
		private static void _AddRichTextBox(InlineField ilfree, InlineUIContainer uicontainer)
		{
			// create the control and insert
            var rtb = new RichTextBox();
			rtb.MinHeight = 100;
			rtb.SpellCheck.IsEnabled = true;
			var doc = new FlowDocument();
			// A Run can belong to only one parent, so the editor gets a copy while the original
			// stays in the report until it is swapped out.
			var para = new Paragraph(_Clone(ilfree)); // not use the same run instance
			doc.Blocks.Add(para);
			rtb.Document = doc;
			uicontainer.Child = rtb;
			uicontainer.Tag = ilfree;
		}

        /* Add custom controls */
        private static void _AddExtraFieldTextBox(InlineField ilfree, InlineUIContainer uicontainer)
        {
            /* added extra functionality for custom calculator/quest calc to show checkboxes */
            if (ilfree.ValueType == "TypeBool")
            {
                // The checkbox keeps the calculation agent in Tag and the field name in Content;
                // parser_RichToField rebuilds the field from those two.
                var rcb = new CheckBox();
				try
				{
					// A missing style is reported to the user, and the checkbox is still created
					// with the default look.
					rcb.Style = (Style)Application.Current.FindResource("CheckBoxStyle");
				}
				catch (ResourceReferenceKeyNotFoundException ex)
				{
					ServiceContainer.Current.GetService<IMessageBoxService>().ShowErrorMessage("Resource not found", ex.Message, null);
				}
                rcb.Tag = ilfree.CalculationAgent;
				rcb.Content = ilfree.FieldName;
                // Only the exact string "True" checks the box; null, other casing or non-string
                // values leave it unchecked.
                rcb.IsChecked = ilfree.Value as string == "True" ? true : false;
                uicontainer.Child = rcb;
            }
			else // resume with rest
			{
				// create the control and insert
				var rtb = new RichTextBox();
				var doc = new FlowDocument();
				try
				{
					rtb.Style = (Style)Application.Current.FindResource("RichTextBoxInsertStyle");
					doc.Style = (Style)Application.Current.FindResource("FlowDocumentStyle");
				}
				catch (System.Exception)
				{
					throw;
				}

				var para = new Paragraph(_Clone(ilfree)); // not use the same run instance
				doc.Blocks.Add(para);
				rtb.Document = doc;
				uicontainer.Child = rtb; // change control.
				uicontainer.Tag = ilfree;
			}
		}
			
		/// <summary>
		/// Copies agent, name and value only; Format, ValueType and PropertyName are not carried
		/// over.
		/// </summary>
		private static InlineField _Clone(InlineField field)
		{
			return new InlineField()
			{
				CalculationAgent = field.CalculationAgent,
				FieldName = field.FieldName,
				Value = field.Value,
				Text = field.Value as string

            };
		}

		// *************************************************************
		// After usage or/and edit. Convert the control to normal text 
		// *************************************************************
		public static void RichTextBoxToField(FlowDocument flowdoc)
		{
			try
			{
				DocumentParser parser = new DocumentParser();
				var lstUC = new List<InlineUIContainer>(); // richtextbox ..extefieldcontrols etc
				parser.Tag2 = lstUC;
				var lstIL = new List<InlineField>(); // collect the removed runs
				parser.Tag = lstIL;
				parser.VisualVisited += parser_RichToField;
				// The same pairwise lists as FieldToRichTextBox, here holding containers to remove
				// and fields to put back.
				parser.Walk<InlineField>(flowdoc);
				// reinsert at original position with InlineField run instead of custom control
				for (int i = 0; i < lstUC.Count(); i++)
				{
					var il = lstIL[i];
					var uc = lstUC[i];
					// The checked parent is the container's, not the field's, because the
					// container is what sits in the paragraph now.
					if (uc.Parent is Paragraph para)
					{
						para.Inlines.InsertBefore(uc, il);
						para.Inlines.Remove(uc);
					}
				}
			}
			catch(System.Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Walk callback: turns each hosted editor back into a field holding the edited text or the
		/// checkbox state.
		/// </summary>
		static void parser_RichToField(object sender, object visitedObject, bool start)
		{
			try
			{
				DocumentParser parser = sender as DocumentParser;
				if (parser == null)
				{
					return;
				}
				
				if (visitedObject is RichTextBox rtb)
				{
					if (rtb.Parent is InlineUIContainer container)
					{
						var para = rtb.Document.Blocks.FirstBlock as Paragraph;
						if (para == null)
						{
							// An editor with no leading paragraph is skipped and stays in the
							// document.
							return;
						}
						// The first inline is the copy placed by _AddRichTextBox; if the user
						// removed it while editing, the field kept on the container is used.
						var orgInline = para.Inlines.FirstInline as InlineField ?? container.Tag as InlineField;
						if (orgInline == null)
						{
							return;
						}
						var contents = GetFlowDocumentContent(rtb.Document);
						var il = _Clone(orgInline);
						// TextRange.Text ends with a paragraph break "\r\n", so two characters are
						// cut; for example "abc\r\n" becomes "abc".
						il.Value = contents.Substring(0, contents.Length - 2); // remove template paragraph
                        (parser.Tag2 as List<InlineUIContainer>).Add(container);
						(parser.Tag as List<InlineField>).Add(il);
                    }
				}

				/* conversion from check field */
				if (visitedObject is CheckBox chk)
				{
					if (chk.Parent is InlineUIContainer container)
					{
						var il = new InlineField()
						{
							FieldName = (string)chk.Content,
							CalculationAgent = chk.Tag as string,
							ValueType = "TypeBool",
							Value = chk.IsChecked.ToString()
						};
						(parser.Tag2 as List<InlineUIContainer>).Add(container);
						(parser.Tag as List<InlineField>).Add(il);
                    }
				}
            }
			catch (System.Exception)
			{
				throw;
			}
        }

		public static string GetFlowDocumentContent(FlowDocument richflow)
		{
			TextRange tr = new TextRange(richflow.ContentStart, richflow.ContentEnd);
			return tr.Text;
		}

		/// <summary>
		/// Set RichtTextFormat in TextRange
		/// </summary>
		/// <param name="rtf"> RTF string</param>
		/// <param name="range"> TextRange</param>
		public static void SetRTF(string rtf, TextRange range)
		{
			try
			{
				using (MemoryStream memory = new MemoryStream())
				{
					using (StreamWriter writer = new StreamWriter(memory))
					{
						writer.Write(rtf);
						writer.Flush();
						memory.Seek(0, SeekOrigin.Begin);
						// The stream is rewound first because Load reads from the current
						// position.
						range.Load(memory, DataFormats.Rtf);
					}
				}
			}
			catch (System.Exception)
			{
				throw;
			}
        }		

		/// <summary>
		/// Read the RTF string from TextRange
		/// </summary>
		/// <param name="range"> TextRange</param>
		/// <returns> rtf string with description </returns>
		public static string GetRTF(TextRange range)
		{
			try
			{

				using (MemoryStream memory = new MemoryStream())
				{
					using (StreamWriter writer = new StreamWriter(memory))
					{
						// The writer is never written to; Save writes straight to the memory
						// stream.
						range.Save(memory, DataFormats.Rtf);
						memory.Flush();
						// Rewind so the reader starts at the beginning of the saved RTF.
						memory.Position = 0;
						return new StreamReader(memory).ReadToEnd();
					}
				}
			}
			catch (System.Exception)
			{
				throw;
			}
        }
	}
}
