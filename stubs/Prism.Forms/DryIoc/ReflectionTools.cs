// Stands in for DryIoc's ReflectionTools (DryIoc), which no registry serves.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DryIoc
{
    public static class ReflectionTools
    {
        /// <summary>All custom attributes of the member, or only those of the given type.</summary>
        public static IEnumerable<Attribute> GetAttributes(this MemberInfo member, Type attributeType = null, bool inherit = false)
        {
            return member.GetCustomAttributes(attributeType ?? typeof(Attribute), inherit).Cast<Attribute>();
        }
    }
}
