/*
 * Returns the public fields that Type.GetFields finds on the given type, with no filtering by
 * field type or name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ScreenShot.Helpers
{
    public static class ReflectionHelper
    {
        public static IEnumerable<FieldInfo> GetAllPublicButtonStateFields(Type type)
        {
            return type.GetFields().Where(f => f.IsPublic);
        }
    }
}
