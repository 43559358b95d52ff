/*
 * Prepares a report FlowDocument for display and fills in its fields. ReadFlowDocument runs on an
 * XamlDocument that is already set, in this order: it reads the report name and title from the
 * first report-properties section and detaches that section, loads image sources from their tags,
 * indexes every visited element by type in a FieldCollector, and detaches the header and footer
 * blocks. PopulateInlineFieldContracts, GetEditableFields and AddValues read or write fields
 * through that index, and build it on first use if ReadFlowDocument was never called. AddValues
 * matches values to fields by name and computes formulas with FormulaCalculator.
 */
namespace ralvaTra.Patient.Reports.Parser
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.IO;
	using System.Windows;
	using System.Windows.Documents;
	using System.Windows.Controls;
	using System.Windows.Media.Imaging;
	using System.Windows.Xps;
	using ralvaTra.Patient.Data;
	using ralvaTra.Patient.Reports.Parser.Document;
	using System.Collections;

	
	public class DocumentManager
	{
		public string XamlData { get; set; }

		private FlowDocument _xamlDocument;
		public FlowDocument XamlDocument
		{
			get	{	return _xamlDocument;	}
			set { _xamlDocument = value; }
		}


		/// <summary>
		/// Index of document elements grouped by type. ReadFlowDocument creates it, or the field
		/// methods create it lazily, and later calls reuse it, so it reflects the document as it
		/// was when it was first walked.
		/// </summary>
		private FieldCollector _fieldCache;
		public FieldCollector FieldCache 
		{
			get { return _fieldCache; }
		}

		public string ReportName { get; set; }

		public string Title { get; set; }

		public double PageHeight { get; set; }
		public double PageWidth { get; set; }

		// Resource path of image

		public string XamlImagePath
		{
			get { return ImageHelper.ReportImagePathFull; }
		}




		/// <summary>
		/// The first header and footer sections found. They are kept here after being detached from
		/// the document's top-level blocks, and both stay null when the document has no header
		/// section.
		/// </summary>
		private Block _headerBlock = null;
		private Block _footerBlock = null;

		public DocumentManager()
		{
		}

		public FlowDocument ReadFlowDocument()
		{
			// Runs before fields are collected, so the properties section is already detached when
			// the document is walked.
			_HandleReportSections(XamlDocument);

			SetImageSource();


			// The cache is built before the header and footer are detached, so fields inside them
			// are still indexed and AddValues can fill them.
			_fieldCache = new FieldCollector(XamlDocument);
			_fieldCache.CollectFields();

			_PopulateHeaderFooter();

		
			return XamlDocument;
		}

		/// <summary>
		/// Returns all inline fields in an Array
		/// </summary>
		/// <returns></returns>
		public InlineFieldContract[] PopulateInlineFieldContracts()
		{
			if (_fieldCache == null)
			{
				_fieldCache = new FieldCollector(XamlDocument);
				_fieldCache.CollectFields();
			}					
			// The lists hold objects of exactly this runtime type, so subclasses of InlineField
			// are not included.
			ArrayList inlineFields = _fieldCache.GetFlowDocumentVisualListByType(typeof(InlineField));
			
			List<InlineFieldContract> contracts = new List<InlineFieldContract>();
		
			foreach (object o in inlineFields)
			{
				InlineField field = o as InlineField;
								
				// Each InlineField yields a contract with no value, while the formula parameters
				// below carry their TempValue.
				InlineFieldContract contract = new InlineFieldContract(field.FieldName, field.CalculationAgent);
				contracts.Add(contract);
			
			}
		
			ArrayList inlineFormulas = _fieldCache.GetFlowDocumentVisualListByType(typeof(InlineFormula));
		
			foreach (object o in inlineFormulas)
			{
				InlineFormula field = o as InlineFormula;
				foreach (ParameterField param in field.Parameters)
				{
					InlineFieldContract contract = new InlineFieldContract();
					contract.CalculationAgent = param.CalculationAgent;
					contract.FieldName = param.FieldName;
					contract.Value = param.TempValue;

					contracts.Add(contract);
				}
			}
		
			// Clean up unwanted fields
		
			List<InlineFieldContract> final = new List<InlineFieldContract>();
			// Contracts without a name or a calculation agent are dropped, and several contracts
			// with the same name are all kept.
			foreach (InlineFieldContract contract in contracts)
			{
				if (contract.FieldName != null && contract.CalculationAgent != null)
				{
					final.Add(contract);
				}
			}

			return final.ToArray<InlineFieldContract>();
		}

		public List<InlineField> GetEditableFields()
		{
			if (_fieldCache == null)
			{
				_fieldCache = new FieldCollector(XamlDocument);
				_fieldCache.CollectFields();
			}
		
			ArrayList inlineFields = _fieldCache.GetFlowDocumentVisualListByType(typeof(InlineField));
		
			List<InlineField> finalFields = new List<InlineField>();
			foreach (object o in inlineFields)
			{
				InlineField field = o as InlineField;

				// Only fields whose calculation agent exactly matches one of these three names are
				// returned as editable.
				if (field.CalculationAgent == "CustomCalculator" || field.CalculationAgent == "QuestionnaireCalculator")
				{
					finalFields.Add(field);
				}
				else if (field.CalculationAgent == "FreeTextField") 
				{
					finalFields.Add(field);
				}
			}

			return finalFields;
		}

		private void _PopulateFields()
		{
			ArrayList inlineFields = _fieldCache.GetFlowDocumentVisualListByType(typeof(InlineField));
			
		}

		public FlowDocument AddValues(InlineFieldContract[] contracts)
		{
			try 
			{
				if (_fieldCache == null)
				{
					_fieldCache = new FieldCollector(XamlDocument);
					_fieldCache.CollectFields();
				}
		
				// An empty array returns the document unchanged, so existing values stay;
				// contracts must not be null.
				if (contracts.Count<InlineFieldContract>() == 0)
				{
					return XamlDocument;
				}

				Dictionary<string, string> fields = new Dictionary<string, string>();
		
				// Add all fields to dictionary
				foreach (InlineFieldContract contract in contracts)
				{
					// The first contract for a name wins and later ones are ignored. FieldName
					// must not be null, because Dictionary rejects null keys.
					if (!fields.ContainsKey(contract.FieldName))
					{
						fields.Add(contract.FieldName, contract.Value);
					}
				}


				ArrayList inlineFields = _fieldCache.GetFlowDocumentVisualListByType(typeof(InlineField));

				string val = "";
				foreach (object o in inlineFields)
				{
					InlineField field = o as InlineField;
			
					if (field.FieldName != null)
					{
						// Every named field is blanked first, so a field with no matching
						// contract, or with a null value, ends up empty instead of keeping its old
						// value.
						field.Value = "";
						if (fields.TryGetValue(field.FieldName, out val))
						{
							if (val != null)
							{
								field.Value = val;
							}

						}
					}
				}	

				inlineFields.Clear();

				inlineFields = _fieldCache.GetFlowDocumentVisualListByType(typeof(InlineFormula));

				foreach (object o in inlineFields)
				{
					InlineFormula formula = o as InlineFormula;
					ParameterField[] parameters = formula.Parameters;

					// Values are gathered in parameter order, so the first parameter becomes {1}
					// in the formula, the second becomes {2}, and so on.
					List<double> values = new List<double>();
					foreach (ParameterField param in parameters)
					{
						if (param.FieldName != null)
						{
							if (fields.TryGetValue(param.FieldName, out val))
							{
								if (val != null)
								{
									double dval;
									if (double.TryParse(val, out dval))
									{
										values.Add(dval);
									}
								}
							}
						}
					}

					// The formula is computed only when every parameter had a name, a matching
					// contract and a number that double.TryParse accepts; otherwise its previous
					// Value stays. Example: values "2" and "3" with formula "{1}*{2}" give "6",
					// but if "3" were "abc" only one value is gathered and nothing changes.
					if (values.Count<double>() == parameters.Count<ParameterField>())
					{
						FormulaCalculator fc = new FormulaCalculator(formula.Formula, values.ToArray());
						double end = fc.Calc();

						formula.Value = end.ToString();
					}
				}


				inlineFields.Clear();

				inlineFields = _fieldCache.GetFlowDocumentVisualListByType(typeof(InlineDocument));

				foreach (object o in inlineFields)
				{
					InlineDocument idoc = o as InlineDocument;
					if (idoc.PropertyName != null)
					{
						// Document properties take the contract value as it is, null included, and
						// are left untouched when no contract matches.
						if (fields.TryGetValue(idoc.PropertyName, out val))
						{
							idoc.Value = val;
						}
					}
				}

				return XamlDocument;
			}
			catch (Exception)
			{
				throw;
			}

		}

		private void _PopulateHeaderFooter()
		{
			// Without a header section the method returns before looking for a footer, so a footer
			// on its own is never detached.
			ArrayList items = _fieldCache.GetFlowDocumentVisualListByType(typeof(ralvaTra.Patient.Reports.Parser.Document.HeaderSection));			
			if (items.Count == 0)
			{
				return;
			}
			_headerBlock = items[0] as Block;

			
			items = _fieldCache.GetFlowDocumentVisualListByType(typeof(ralvaTra.Patient.Reports.Parser.Document.FooterSection));
			_footerBlock = items.Count > 0 ? items[0] as Block : null;

			Block block = XamlDocument.Blocks.FirstBlock;
			// Only top-level blocks are scanned. The next block is read before the current one is
			// removed, so the loop carries on past a removed block.
			while (block != null)
			{
				Block next = block;
				block = block.NextBlock;

				if (next == _headerBlock || next == _footerBlock)
				{
					XamlDocument.Blocks.Remove(next);
				}
			}
		}

		public void LoadFieldValue()
		{
		}


		/// <summary>
		/// Reads the report properties section into ReportName and Title
		/// and removes that section from the document.
		/// </summary>
		/// <param name="fdoc">FlowDocument to parse</param>
		private void _HandleReportSections(FlowDocument fdoc)
		{
			DocumentParser parser = new DocumentParser();

			List<ReportPropertiesSection> reportsections = parser.Walk<ReportPropertiesSection>(fdoc);
			List<FormulaSection> formulasections = parser.Walk<FormulaSection>(fdoc);			

			if (reportsections.Count == 0)
				return;

			// Only the first properties section is used, and any others stay in the document.
			ReportPropertiesSection properties = reportsections[0];
			if (properties == null)
				return;

			ReportName = properties.ReportName;
			Title = properties.ReportTitle;

			DependencyObject notused = properties.Parent;
			// The section is removed from its parent when that parent is a FlowDocument or a
			// Section; under any other parent it stays where it is.
			if (notused is FlowDocument)
			{
				((FlowDocument)notused).Blocks.Remove(properties);
				notused = null;
			}

			if (notused is Section)
			{
				((Section)notused).Blocks.Remove(properties);
				notused = null;
			}
		}

		public void SetImageSource()
		{
			DocumentParser parser = new DocumentParser();
			List<Image> imageArr = new List<Image>();
			parser.Tag = imageArr;
			parser.VisualVisited += new DocumentParser.DocumentVisitedEventHandler(parser_VisualVisited);
			parser.Walk(XamlDocument);

			foreach (Image img in imageArr)
			{
				try
				{
					if (img.Tag is string)
					{
						// An image whose Tag is a file name gets a bitmap loaded from that name
						// under XamlImagePath as a file URI; an image with any other Tag keeps its
						// current source.
						img.Source = new BitmapImage(new Uri("file:///" + Path.Combine(XamlImagePath, img.Tag.ToString())));
					}

				}
				catch (Exception)
				{
					throw;
				}
			}

		}


		public string[] GetImageList()
		{
			DocumentParser parser = new DocumentParser();
			List<Image> imageArr = new List<Image>();
			parser.Tag = imageArr;
			parser.VisualVisited += new DocumentParser.DocumentVisitedEventHandler(parser_VisualVisited);
			parser.Walk(XamlDocument);


			List<string> imagelist = new List<string>();
			foreach (Image img in imageArr)
			{
				// A non-string Tag gives a null entry, so the array has one entry per image.
				imagelist.Add(img.Tag as string);
			}

			return imagelist.ToArray();
		}

		/// <summary>
		/// Shared by the three image walks. It collects Image controls into the List&lt;Image&gt;
		/// placed in the parser's Tag, and ignores any other object, as well as a parser whose Tag
		/// holds no such list.
		/// </summary>
		void parser_VisualVisited(object sender, object visitedObject, bool start)
		{
			if (!(visitedObject is System.Windows.Controls.Image))
				return;

			DocumentParser parser = sender as DocumentParser;
			if (parser == null)
				return;

			List<Image> imageArr = parser.Tag as List<Image>;
			if (imageArr == null)
				return;

			imageArr.Add((visitedObject as Image));
		}

		public void RemoveImageSource()
		{
			DocumentParser parser = new DocumentParser();
			List<Image> imageArr = new List<Image>();
			parser.Tag = imageArr;
			parser.VisualVisited += new DocumentParser.DocumentVisitedEventHandler(parser_VisualVisited);
			parser.Walk(XamlDocument);


			foreach (Image img in imageArr)
			{
				// Every image found loses its source, including images whose source SetImageSource
				// did not set.
				img.Source = null;
			}
		

		}
	}
}
