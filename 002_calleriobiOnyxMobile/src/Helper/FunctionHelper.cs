/*
 * Helpers for function names. One builds an unused name by adding a numeric suffix, and the other
 * asks the service whether a chosen name already exists. Virtual access points and unchanged names
 * pass both without a check.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.Services.Function;
using callerio.biOnyx.Shared.Models.DTO.Function;

namespace callerio.biOnyx.Mobile.Helper
{
    public static class FunctionHelper
    {
        /// <summary>
        /// Tries the plain name first, then "name 2", "name 3" and so on. For example, with "Door"
        /// and "Door 2" taken it returns "Door 3". The used names are fetched once, on the first
        /// pass that needs them, and reused for the later suffixes.
        /// </summary>
        public static async Task<string> CreateValidFunctionNameAsync(
            string newFunctionName,
            IFunctionServiceClient functionServiceClient,
            string oldFunctionName = null,
            FunctionTypeEnum functionType = FunctionTypeEnum.Unknown)
        {
            IEnumerable<string> functionNamesUsedInSystem = null;

            int suffix = 1;
            while (suffix < int.MaxValue)
            {
                string functionNameToCheck = suffix == 1
                    ? newFunctionName
                    : $"{newFunctionName} {suffix}";

                if (functionType == FunctionTypeEnum.VirtualAccessPoint)
                {
                    return functionNameToCheck;
                }
                
                // A candidate equal to the function's current name is accepted, even if the
                // system's list contains it.
                if (oldFunctionName != null && oldFunctionName == functionNameToCheck)
                {
                    return functionNameToCheck;
                }

                if (functionNamesUsedInSystem == null)
                {
                    functionNamesUsedInSystem =
                        await functionServiceClient.GetFunctionNamesForSystemAsync().ConfigureAwait(true);
                }
                
                if (!IsFunctionNameInUse(functionNameToCheck, functionNamesUsedInSystem))
                {
                    return functionNameToCheck;
                }

                suffix++;
            }

            // Reached only when every suffix below int.MaxValue is taken; the name is then
            // returned without a suffix.
            return newFunctionName;
        }

        public static async Task<bool> ValidateFunctionNameAsync(
            IFunctionServiceClient functionServiceClient,
            string oldFunctionName,
            string newFunctionName,
            FunctionTypeEnum functionType)
        {
            if (oldFunctionName == newFunctionName || functionType == FunctionTypeEnum.VirtualAccessPoint)
            {
                return true;
            }

            var response = await functionServiceClient.FunctionNameExistsAsync(newFunctionName, functionType).ConfigureAwait(true);
            // The name is valid only when the service reports that no function of this type
            // already has it.
            return !response.Exists;
        }

        private static bool IsFunctionNameInUse(string functionName, IEnumerable<string> functionNamesUsedInSystem)
        {
            // A null or empty list means no name is in use.
            if (functionNamesUsedInSystem == null || !functionNamesUsedInSystem.Any())
            {
                return false;
            }

            return functionNamesUsedInSystem.Contains(functionName);
        }
    }
}
