/*
 * Builds a flat list of CompositeContainer entries from one composite and up to three levels of
 * sub-composite links, then finds entries by their position indexes. Populate clears the shared
 * _containers list and refills it by walking CompositeToComposite links depth first, one container
 * per leaf. GetCompositeContainer and HasDescendant only read that list, so they see the latest
 * Populate result or whatever list was assigned through Containers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ralvaTra.Patient.Data.HL7
{
    public class CompositeHelper
    {
        private List<Composite> _composites;
        private List<CompositeToComposite> _compositeToComposites;
        private List<CompositeContainer> _containers;
        /// <summary>
        /// Set by Populate and copied by _AddToContainer into each container it builds, so it must
        /// be set before the walk begins.
        /// </summary>
        private int _componentId;

        /// <summary>
        /// Both arrays are copied into lists with ToList; a null array throws
        /// ArgumentNullException.
        /// </summary>
        public CompositeHelper(Composite[] vc, CompositeToComposite[] vctc)
        {
            _containers = new List<CompositeContainer>();
            _composites = vc.ToList();
            _compositeToComposites = vctc.ToList();
        }

        public List<CompositeContainer> Containers
        {
            get
            {
                return _containers;
            }
            set
            {
                _containers = value;
            }
        }

        /// <summary>
        /// Helper function to look for the composite container
        /// </summary>
        /// <param name="cs"></param>
        /// <param name="level"></param>
        /// <returns></returns>
        public CompositeContainer GetCompositeContainer(CompositeStruct cs, int level)
        {
            try
            {
                List<CompositeContainer> containers = new List<CompositeContainer>();
                // Level 0 needs an exact ParentIndex match. While more than one candidate remains
                // and some candidate uses the next level (index 0 or more), it narrows by
                // ChildIndex and then by GrandChildIndex. Example: for parent 1 with children 0
                // and 1, asking for child 1 leaves only the child 1 entry.
                if (level == 0)
                {
                    containers = _containers.Where(item => item.ParentIndex == cs.ParentIndex).ToList();
                    if (containers.Count > 1)
                    {
                        if (containers.Where(item => item.ChildIndex >= 0).Count() > 0)
                        {
                            containers = containers.Where(item => item.ChildIndex == cs.ChildIndex).ToList();
                        }
                    }
                    if (containers.Count > 1)
                    {
                        if (containers.Where(item => item.GrandChildIndex >= 0).Count() > 0)
                        {
                            containers = containers.Where(item => item.GrandChildIndex == cs.GrandChildIndex).ToList();
                        }
                    }
                }

                // Level 1 accepts any ParentIndex at or above the one asked for but needs an equal
                // ChildIndex, then narrows by GrandChildIndex as level 0 does.
                if (level == 1)
                {
                    containers = _containers.Where(item => item.ParentIndex >= cs.ParentIndex 
                    && item.ChildIndex == cs.ChildIndex).ToList();
                    if (containers.Count > 1)
                    {
                        if (containers.Where(item => item.GrandChildIndex >= 0).Count() > 0)
                        {
                            containers = containers.Where(item => item.GrandChildIndex == cs.GrandChildIndex).ToList();
                        }
                    }
                }

                // Level 2 needs an equal GrandChildIndex, with parent and child indexes at or
                // above the ones asked for, and does no further narrowing.
                if (level == 2)
                {
                    containers = _containers.Where(item => item.ParentIndex >= cs.ParentIndex 
                    && item.ChildIndex >= cs.ChildIndex 
                    && cs.GrandChildIndex == item.GrandChildIndex).ToList();
                }

                // Returns the first remaining match in list order. With no match, or a level other
                // than 0 to 2, the list is empty and indexing throws ArgumentOutOfRangeException.
                return containers[0];
            }
            catch
            (Exception e)
            {
                throw e;
            }
        }

        public bool HasDescendant(CompositeStruct cs)
        {
            try
            {
                // True only when exactly one container has all three indexes equal; no match and
                // several matches both give false.
                if(_containers.Where(item => item.ParentIndex == cs.ParentIndex
                && item.ChildIndex == cs.ChildIndex
                && item.GrandChildIndex == cs.GrandChildIndex).ToList().Count() == 1)
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return false;
        }

        /// <summary>
        /// Method to get a composite and least put it in composite containers
        /// </summary>
        /// <param name="componentId"></param>
        /// <param name="compositeId"></param>
        public void Populate(int componentId, int compositeId)
        {
            _componentId = componentId;
            try
            {
                // Clearing first means each call replaces, rather than extends, the result of any
                // earlier call.
                _containers.Clear();
                var main = _GetComposite(compositeId);
                // A composite without subs yields one container with all indexes 0, an empty
                // description and LastCompositeId 0, because no parent, child or grandchild is
                // passed.
                if(main.HasSub == false)
                {
                    _containers.Add(_AddToContainer(main, null, null, null, 0, 0, 0));
                    return;
                }
                // Links are taken in array order, and each link's position within its level,
                // counting from 0, becomes that level's index.
                var subs = _compositeToComposites.Where(item => item.CompositeId == main.CompositeId).ToList();
                int index1 = -1;
                foreach (var sub in subs)
                {
                    index1 ++;
                    var sub1 = _GetComposite(sub.SubCompositeId);
                    // The link's Name replaces the description of the fetched composite, so the
                    // text joined into CompositeDesc comes from the link.
                    sub1.Description = sub.Name;
                    
                    if(sub1.HasSub == false)
                    {
                        // A leaf at the first level gets -1 for the unused deeper levels. Example:
                        // main links to A then B, and B links to C and D; A gives (0,-1,-1), C
                        // gives (1,0,-1) and D gives (1,1,-1).
                        _containers.Add(_AddToContainer(main, sub1, null, null, index1, -1, -1));
                    }
                    else
                    {
                        var subsubs = _compositeToComposites.Where(item => item.CompositeId == sub.SubCompositeId).ToList();
                        int index2 = -1;
                        foreach (var subsub in subsubs)
                        {
                            index2 ++;
                            var subsub2 = _GetComposite(subsub.SubCompositeId);
                            subsub2.Description = subsub.Name;
                            if(subsub2.HasSub == false)
                            {
                                _containers.Add(_AddToContainer(main, sub1, subsub2, null, index1, index2, -1));
                            }
                            else
                            {
                                var subsubsubs = _compositeToComposites.Where(item => item.CompositeId == subsub.SubCompositeId).ToList();
                                int index3 = -1;
                                foreach (var subsubsub in subsubsubs)
                                {
                                    index3 ++;
                                    var subsubsub3 = _GetComposite(subsubsub.SubCompositeId);
                                    subsubsub3.Description = subsubsub.Name;
                                    // Only three levels below the main composite are walked. A
                                    // third-level composite with its own subs stops Populate with
                                    // NotSupportedException, and the containers added before that
                                    // stay in the list.
                                    if(subsubsub3.HasSub == true)
                                    {
                                        throw new NotSupportedException();
                                    }
                                    
                                    _containers.Add(_AddToContainer(main, sub1, subsub2, subsubsub3, index1, index2, index3));
                                }
                            }
                        }
                    }
                }
                // If the main composite has subs but no links, nothing was added and this indexing
                // throws ArgumentOutOfRangeException.
                _containers[0].ComponentTypeId = componentId;
            }
            catch
            (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Helper function to get the composite from the composites
        /// </summary>
        /// <param name="compositeId"></param>
        /// <returns></returns>
        private Composite _GetComposite(int compositeId)
        {
            // Single throws InvalidOperationException when no composite, or more than one, has
            // this id.
            return _composites.Where(item => item.CompositeId == compositeId).Single();
        }

        /// <summary>
        /// Helper function to join the composites the indexes
        /// </summary>
        /// <param name="main"></param>
        /// <param name="parent"></param>
        /// <param name="child"></param>
        /// <param name="grandchild"></param>
        /// <param name="iparent"></param>
        /// <param name="ichild"></param>
        /// <param name="igrandchild"></param>
        private CompositeContainer _AddToContainer(Composite main, Composite parent, Composite child, Composite grandchild,
        int iparent, int ichild, int igrandchild)
        {
            try
            {
                // Each non-null level overwrites LastCompositeId, so it ends as the id of the
                // deepest composite passed.
                CompositeContainer container = new CompositeContainer();

                container.ParentIndex = iparent;
                container.ChildIndex = ichild;
                container.GrandChildIndex = igrandchild;
                container.ComponentTypeId = _componentId;
                if (parent != null)
                {
                    container.LastCompositeId = parent.CompositeId;
                    // Descriptions go through the CompositeDesc setter, which adds a caret
                    // separator once the text is non-empty.
                    container.CompositeDesc = parent.Description;
                }
                if (child != null) 
                { 
                    container.LastCompositeId = child.CompositeId;
                    container.CompositeDesc = container.CompositeDesc + "^" + child.Description;
                }
                if (grandchild != null) 
                { 
                    container.LastCompositeId = grandchild.CompositeId;
                    container.CompositeDesc = container.CompositeDesc + "^" + grandchild.Description;
                }
                return container;
            }
            catch (Exception e)
            {
                    throw e;
            }

        }
    }
}
