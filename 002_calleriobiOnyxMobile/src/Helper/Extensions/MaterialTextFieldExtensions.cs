/*
 * Forces each ValidationBehavior attached to a MaterialTextField to validate, then sets the
 * field's error flag from the result. If there are several such behaviors, each one overwrites
 * HasError, so the last one decides.
 */
using System;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Behaviors.Internals;
using XF.Material.Forms.UI;

namespace callerio.biOnyx.Mobile.Helper.Extensions
{
    public static class MaterialTextFieldExtensions
    {
        public static async Task ValidateTextFieldAsync(this MaterialTextField m)
        {
            foreach (var behavior in m.Behaviors)
            {
                if (behavior is ValidationBehavior validationBehavior)
                {
                    // This is awaited before IsValid is read, so IsValid reflects this validation.
                    await validationBehavior.ForceValidate().ConfigureAwait(true);
                    if (!validationBehavior.IsValid)
                    {
                        m.HasError = true;
                    }
                    else
                    {
                        m.HasError = false;
                    }
                }
            }
        }
    }
}
