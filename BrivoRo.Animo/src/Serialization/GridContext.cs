using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using BrivoRo.Animo.Grid;

namespace BrivoRo.Animo.Serialization
{
    /// <summary>
    /// The grid being saved or loaded. While loading it collects the [Reference] members read as
    /// ids and sets them to the loaded objects once every object exists.
    /// </summary>
    public class GridContext
    {
        public VoxelGrid Grid { get; }

        private readonly List<(object ids, MemberInfo member, object target)> references = new List<(object, MemberInfo, object)>();

        public GridContext(VoxelGrid grid) => Grid = grid;

        public void AddReference(Guid id, MemberInfo member, object target) => references.Add((id, member, target));

        public void AddReference(Guid[] ids, MemberInfo member, object target) => references.Add((ids, member, target));

        /// <summary>
        /// Sets each collected member: a single id to its object, an id list to a new list of the
        /// member's type holding the objects in order.
        /// </summary>
        public void ResolveReferences()
        {
            foreach (var (ids, member, target) in references)
            {
                var memberType = member is PropertyInfo pi ? pi.PropertyType : ((FieldInfo)member).FieldType;
                object value;
                if (ids is Guid id)
                {
                    value = Grid.GetObjectById(id);
                }
                else
                {
                    var list = (IList)Activator.CreateInstance(memberType);
                    foreach (var listId in (Guid[])ids)
                        list.Add(Grid.GetObjectById(listId));
                    value = list;
                }

                switch (member)
                {
                    case PropertyInfo property: property.SetValue(target, value); break;
                    case FieldInfo field: field.SetValue(target, value); break;
                }
            }
            references.Clear();
        }
    }
}
