/*
 * Packs a Model, its SVM-specific extra data and a Problem into one text as three UTF-8 XML
 * documents joined by two fixed marker strings. Import splits on those markers and deserializes
 * the parts in the same order. Only the SVM model type is handled; any other type throws
 * NotImplementedException in both directions.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using ralvaTra.Signum.MachineLearning.Data;


namespace ralvaTra.Signum.MachineLearning.Logics {
  public static class ModelHelper {
    static string _ModelDataSeparator {
      get {
        return "{941831FB-4C6D-4E45-9FBA-7A4F234CA1E8}-{630FE172-972D-4A83-ABB5-883F6AF34261}-{78D9C7E6-B3F3-42EA-9030-8884D3FEF5D9}";
      }
    }

    static string _ExtraDataSeparator  {
      get {
        return "{5CB5775F-6E5D-49C5-9418-23C4847138EB}-{988DCD16-F5AB-4B26-A531-632F607F9533}-{B84CAF6B-D407-4934-9F55-7A1B9696838B}";
      }
    }

    public static string Export(Model model, object extraData, Problem problem) {
      StringBuilder export = new StringBuilder();

      XmlSerializer xml_serializer = new XmlSerializer(typeof(Model));
      MemoryStream stream = new MemoryStream();
      XmlTextWriter writer = new XmlTextWriter(stream, Encoding.UTF8);

      xml_serializer.Serialize(writer, model);
      stream = (MemoryStream)writer.BaseStream;
      UTF8Encoding encoding = new UTF8Encoding();

      // GetBuffer returns the stream's whole internal buffer, which can be longer than what was
      // written, so only stream.Length bytes are copied out before decoding.
      byte[] buf = stream.GetBuffer();
      byte[] all_bytes = new byte[stream.Length];
      Buffer.BlockCopy(buf, 0, all_bytes, 0, (int)stream.Length);

      export.Append(encoding.GetString(all_bytes));
      export.AppendLine();

      export.Append(_ModelDataSeparator);
      export.AppendLine();

			// The model XML is already appended at this point, but a throw discards the whole
			// builder.
			if (model.ModelTypeId == MachineLearningModelTypes.SVM) {
				SVMModel svm_model = extraData as SVMModel;
				XmlSerializer xml_serializer1 = new XmlSerializer(typeof(SVMModel));
				stream = new MemoryStream();
				writer = new XmlTextWriter(stream, Encoding.UTF8);

				xml_serializer1.Serialize(writer, svm_model);
				stream = (MemoryStream)writer.BaseStream;
				byte[] buf1 = stream.GetBuffer();
				all_bytes = new byte[stream.Length];
				Buffer.BlockCopy(buf1, 0, all_bytes, 0, (int)stream.Length);

				export.Append(encoding.GetString(all_bytes));
			} else {
				throw new NotImplementedException("Unknown model type!");
			}

			export.AppendLine();
      export.Append(_ExtraDataSeparator);
      export.AppendLine();

      XmlSerializer xml_serializer2 = new XmlSerializer(typeof(Problem));
      stream = new MemoryStream();
      writer = new XmlTextWriter(stream, Encoding.UTF8);

      xml_serializer2.Serialize(writer, problem);
      stream = (MemoryStream)writer.BaseStream;
      byte[] buf2 = stream.GetBuffer();
      all_bytes = new byte[stream.Length];
      Buffer.BlockCopy(buf2, 0, all_bytes, 0, (int)stream.Length);

      export.Append(encoding.GetString(all_bytes));

      return export.ToString();
    }

		public static void Import(string import, out Model model, out Object extraData, out Problem problem) {
      // The text must contain the first marker exactly once; a missing or repeated marker gives a
      // part count other than two and is rejected. The second marker is checked the same way
      // below.
      var all = import.Split(new string[] { _ModelDataSeparator }, StringSplitOptions.None);

      if (all.Length != 2) {
        throw new InvalidDataException("Model Import file is invalid!");
      }

      UTF8Encoding encoding = new UTF8Encoding();

      XmlSerializer ser = new XmlSerializer(typeof(Model));
      MemoryStream ms = new MemoryStream(encoding.GetBytes(all[0]));
      model = ser.Deserialize(ms) as Model;

      var extraData_problem = all[1].Split(new string[] { _ExtraDataSeparator }, StringSplitOptions.None);

      if (extraData_problem.Length != 2) {
        throw new InvalidDataException("Model Import file is invalid!");
      }

      if (model.ModelTypeId==MachineLearningModelTypes.SVM) {
        UTF8Encoding encoding1 = new UTF8Encoding();

        // extraData briefly holds the serializer itself before being overwritten with the
        // deserialized SVMModel.
        extraData = new XmlSerializer(typeof(SVMModel));
        // Trim drops the line breaks that Export writes around the markers; the first part keeps
        // its trailing break.
        ms = new MemoryStream(encoding1.GetBytes(extraData_problem[0].Trim()));
        extraData = (extraData as XmlSerializer).Deserialize(ms) as SVMModel;      
      } else {
        throw new NotImplementedException("Unknown model type!");
      }

      UTF8Encoding encoding2 = new UTF8Encoding();

      ser = new XmlSerializer(typeof(Problem));
      ms = new MemoryStream(encoding2.GetBytes(extraData_problem[1].Trim()));
      problem = ser.Deserialize(ms) as Problem;   
    }      
  }
}
