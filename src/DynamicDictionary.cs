using System.Collections.Generic;
using System.Dynamic;

namespace NowherePatrol
{
    /// <summary>
    /// A property bag for `dynamic` use: setting a member stores it by name, reading an unset
    /// member gives null.
    /// </summary>
    public class DynamicDictionary : DynamicObject
    {
        Dictionary<string, object> dictionary = new Dictionary<string, object>();

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            dictionary.TryGetValue(binder.Name, out result);
            return true;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            dictionary[binder.Name] = value;
            return true;
        }
    }
}
