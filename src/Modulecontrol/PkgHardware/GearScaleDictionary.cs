/*
 * Maps product names to gear scale factors, with "Custom" tied to 0. Lookups search the values for
 * the name and return the matching key.
 */
using System.Collections.Generic;
using System.Linq;

namespace ModuleControl.PkgHardware
{
    public class GearScaleDictionary
    {
        private Dictionary<double, string> productGearScaleDictionary = new Dictionary<double, string>();

        public GearScaleDictionary()
        {
            productGearScaleDictionary.Add(0,        "Custom");
            productGearScaleDictionary.Add(1443.555, "105er");
            productGearScaleDictionary.Add(1031.11,  "80er");
        }
        
        public double getGearScale(string name)
        {
            // The search runs on a newly built instance, which holds the same fixed entries as
            // this one; an unknown name returns 0, the same result as "Custom".
            if (new GearScaleDictionary().productGearScaleDictionary.ContainsValue(name))
            {    
                return(new GearScaleDictionary().productGearScaleDictionary.KeyByValue(name));
            }
            else
            {
                return(0);
            }
        }

        public string[] getEntries()
        {
            return (productGearScaleDictionary.Values.ToArray());
        }
    }
}
