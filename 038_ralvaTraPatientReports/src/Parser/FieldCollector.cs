/*
 * Indexes every object that a DocumentParser walk of a FlowDocument reports, grouped by exact
 * runtime type. CollectFields must run before lookups; until then every lookup returns an empty
 * list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Documents;


namespace ralvaTra.Patient.Reports.Parser
{
    public class FieldCollector
    {
        public FlowDocument ReportDocument { get; set; }

        /// <summary>
        /// Keyed by GetType(), so a lookup by a base type finds nothing. Each list keeps its
        /// objects in visit order.
        /// </summary>
        private Dictionary<Type, ArrayList> _documentByType = new Dictionary<Type, ArrayList>();


        public FieldCollector(FlowDocument flowdoc)
        {
            ReportDocument = flowdoc;
        }

        /// <summary>
        /// Calling this again appends every object a second time, because the map is never cleared.
        /// </summary>
        public void CollectFields()
        {
            DocumentParser parser = new DocumentParser();
            parser.VisualVisited += new DocumentParser.DocumentVisitedEventHandler(parse_VisualVisited);
            parser.Walk(ReportDocument);
        }

        void parse_VisualVisited(object sender, object visitedObject, bool start)
        {
            if (visitedObject == null)
                return;


            Type type = visitedObject.GetType();


            if (!_documentByType.ContainsKey(type))
            {
                _documentByType[type] = new ArrayList();
            }

            _documentByType[type].Add(visitedObject);

        }

        public ArrayList GetFlowDocumentVisualListByType(Type type)
        {
            if (type == null)
                return new ArrayList();

            if (!_documentByType.ContainsKey(type))
                return new ArrayList();

            // Returns the stored list itself, so any change a caller makes to it changes the
            // index.
            return _documentByType[type];
        }
    }

}
