/*
 * Description attribute whose constructor argument is a resource key. The first read of
 * Description replaces the stored key with the text from LFCSR.GetString and sets _replaced, so
 * later reads skip the lookup. A key with no resource text stays as the description.
 */
using System;
using System.ComponentModel;

namespace Obnevio.Connector.Utils
{
    /// <summary>
    /// Sets the description stored in the property and event attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    internal sealed class CALDADORDescriptionAttribute : DescriptionAttribute
    {
        private bool _replaced = false;

        public CALDADORDescriptionAttribute(string stringId)
            : base(stringId)
        {
        }

        public override string Description
        {
            get
            {
                if (!_replaced)
                {
                    DescriptionValue = LFCSR.GetString(base.Description);
                    _replaced = true;
                }
                return base.Description;
            }
        }
    }
}
