/*
 * Converts objects to and from JSON through Json.NET with default settings. It also supplies a
 * Json.NET value provider that defers reference members: instead of assigning a value, it passes a
 * Guid or Guid array to the paired GridContext, which records the target and member for later
 * linking. One provider instance is cached per member.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Serialization
{
    public static class AnimoSerializer
    {
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json);
        public static string ToJson(object obj) => JsonConvert.SerializeObject(obj);
    }
    
    internal class DelayedReferenceValueProvider : IValueProvider
    {
        /// <summary>
        /// Keyed weakly on the member, so cached providers do not keep reflected members alive, and
        /// GetFor returns the same instance for repeated lookups of one member.
        /// </summary>
        static readonly ConditionalWeakTable<MemberInfo, DelayedReferenceValueProvider> Cache = new ConditionalWeakTable<MemberInfo, DelayedReferenceValueProvider>();
        
        readonly MemberInfo _member;
        DelayedReferenceValueProvider(MemberInfo member) => _member = member;

        public static DelayedReferenceValueProvider GetFor(MemberInfo member)
        {
            return Cache.GetValue(member, mi => new DelayedReferenceValueProvider(mi));
        }

        public void SetValue(object target, object guidContextTuple)
        {
            // A null reference is written straight to the property or field, and members of any
            // other kind are left untouched.
            if (guidContextTuple == null)
            {
                switch (_member)
                {
                    case PropertyInfo pi: pi.SetValue(target, null); break;
                    case FieldInfo fi: fi.SetValue(target, null); break;
                }
                
            } else if (guidContextTuple is ValueTuple<Guid, GridContext> reference) 
            {
                reference.Item2.AddReference(reference.Item1, _member, target);
            }
            else if (guidContextTuple is ValueTuple<Guid[], GridContext> references)
            {
                references.Item2.AddReference(references.Item1, _member, target);
            }
            else throw new NotSupportedException("expected tuple");
        }

        public object GetValue(object target) => _member switch
        {
            PropertyInfo pi => pi.GetValue(target),
            FieldInfo fi => fi.GetValue(target),
            _ => null
        };
    }
}
