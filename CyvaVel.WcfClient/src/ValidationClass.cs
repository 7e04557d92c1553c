/*
 * WPF ValidationRule classes that work on a BindingGroup rather than on a single value. Each
 * Validate takes the group's first item and casts it to the DTO or view it expects. It then checks
 * that item's fields in order with regular expressions or value tests, and returns the first
 * failure as an invalid ValidationResult with a message, or ValidResult once every check passes.
 * StupidValidationRule is the exception: it reads its field definitions from the aa list and a
 * page id from PageId, checks that page against CacheDataService, and reads the values by
 * reflection from numbered properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using System.Windows.Data;
using CyvaVel.WcfCommon.DTO;
using System.Reflection;
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.Core;
using CyvaVel.WcfCommon;

namespace CyvaVel.WcfClient
{
    public class ValidationClass
    {
        public ValidationClass(){}
    }

    public class categoryAuthValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        { CooCategoryAuthDTO i0 = (value as BindingGroup).Items[0] as CooCategoryAuthDTO;
            if (!i0.categoryId.HasValue || !i0.roleId.HasValue)
            {
                return new ValidationResult(false, "必填");
            }
            return ValidationResult.ValidResult;
        }
    }

    public class mainValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            CooCategoryDTO i0 = (value as BindingGroup).Items[0] as CooCategoryDTO;
            // Because [\s\S] matches any character, this pattern only limits the length to 1–50.
            // The IsNullOrWhiteSpace test is what rejects blank names, so " a " passes: it has 3
            // characters and is not all whitespace.
            Regex r1= new Regex("^[\\s\\S]{1,50}$");
            if (string.IsNullOrWhiteSpace(i0.categoryName) || !r1.IsMatch(i0.categoryName))
            {
                return new ValidationResult(false, "长度（1-50）非空格字符");
            }
            return ValidationResult.ValidResult;
        }
    }

    public class CooItemPatternViewValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            CooItemPatternView2 i0 = (value as BindingGroup).Items[0] as CooItemPatternView2;
            // r1 allows 2–50 non-whitespace characters. r2 needs a letter or underscore first,
            // then 1–49 letters, digits or underscores, giving 2–50 characters in all,
            // case-insensitive. r3 is built from the string S.G returns for "keepWords", and a
            // match against either name rejects that name.
            Regex r1 = new Regex("^[\\S]{2,50}$");//中文名
            Regex r2 = new Regex("^[a-z_]{1}[a-z_0-9]{1,49}$",RegexOptions.IgnoreCase);//字母名
            Regex r3 = new Regex(CyvaVel.WcfClient.ClientCore.S.G("keepWords"));
            if (string.IsNullOrWhiteSpace(i0.pName) || !r1.IsMatch(i0.pName)||r3.IsMatch(i0.pName))
            {
                return new ValidationResult(false, "长度（2-50）非空格字符");
            }
            if (string.IsNullOrWhiteSpace(i0.eName) || !r2.IsMatch(i0.eName) || r3.IsMatch(i0.eName))
            {
                return new ValidationResult(false, "长度（2-50）非空格字符");
            }

            // pTypeId must be present and greater than zero; this check returns the same message
            // text as the name checks.
            if (!i0.pTypeId.HasValue || i0.pTypeId.Value<=0)
            {
                return new ValidationResult(false, "长度（2-50）非空格字符");
            }
            return ValidationResult.ValidResult;
        }
    }


    public class CooPageViewValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            CooPageView i0 = (value as BindingGroup).Items[0] as CooPageView;
            // The names have the same shapes as in the item pattern rule, but there is no
            // keepWords exclusion. For example, pageName "page_1" passes and "1page" fails on its
            // first character.
            Regex r1 = new Regex("^[\\S]{2,50}$", RegexOptions.IgnoreCase);//中文名
            Regex r2 = new Regex("^[a-z_]{1}[a-z_0-9]{1,49}$", RegexOptions.IgnoreCase);//字母名
            if (string.IsNullOrWhiteSpace(i0.UIname) || !r1.IsMatch(i0.UIname))
            {
                return new ValidationResult(false, "长度（2-50）非空格字符");
            }
            if (string.IsNullOrWhiteSpace(i0.pageName) || !r2.IsMatch(i0.pageName))
            {
                return new ValidationResult(false, "长度（2-50）非空格字符");
            }

            return ValidationResult.ValidResult;
        }
    }

    public class CooNavigateValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            CooNavigateTagDTO i0 = (value as BindingGroup).Items[0] as CooNavigateTagDTO;
            Regex r1 = new Regex("^[\\S]{2,20}$", RegexOptions.IgnoreCase);//中文名
            // navigateName is optional, so null or blank passes. Otherwise it must be 2–20
            // non-whitespace characters: "ab" passes and "a b" fails.
            if (!string.IsNullOrWhiteSpace(i0.navigateName) && !r1.IsMatch(i0.navigateName))
            {
                return new ValidationResult(false, "长度（2-50）非空格字符");
            }
            return ValidationResult.ValidResult;
        }
    }


    public class CooPageElementDTOValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            object i0 = (value as BindingGroup).Items[0] as object;
            Regex r0 = new Regex("^(Button|Label|ComboBox|Submit):[a-z_0-9]{2,20}:[\\S]{2,20}$", RegexOptions.IgnoreCase);//name
            return ValidationResult.ValidResult;
        }
    }


    /// <summary>
    /// Validates a row whose values sit in properties v0, v1 and so on, against the field
    /// definitions in aa. PageId and aa are set where the rule is declared, and the order of aa
    /// decides which vN property belongs to which definition.
    /// </summary>
    public class StupidValidationRule : ValidationRule
    {
        public int PageId { get; set; }
        public List<CooItemPatternDTO> aa { get; set; }
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // A null first item is accepted before any page or definition check runs.
            if ((value as BindingGroup).Items[0] == null )
            {
                return ValidationResult.ValidResult;
            }
            List<CooPageDTO> pp = CacheDataService.listCooPageDTOs();
            // Fails when PageId is not positive, when it is not among the cached pages, or when aa
            // has no definitions.
            if (PageId <= 0 || !pp.Any(x=>x.ID == PageId) || aa.Count==0)
            {
                return new ValidationResult(false, "pageError!");
            }
            // An item whose runtime type name does not contain "stupid" (compared in lower case)
            // passes without any field checks.
            if (!(value as BindingGroup).Items[0].GetType().Name.ToLower().Contains("stupid"))
            {
                return ValidationResult.ValidResult;
            }
            // Maps each definition ID to its index; Dictionary.Add throws on a duplicate ID.
            // Because each ID maps back to its own index, definition i always reads property vi.
            Dictionary<int, int> dic = new Dictionary<int, int>();
            for (int i = 0; i < aa.Count; i++)
            {
                dic.Add(aa[i].ID, i);
            }
            for (int i = 0; i < aa.Count; i++)
            {
                string props = "v" + dic[aa[i].ID];
                // Loads the CyvaVel.Core type named StupidDynamic_ followed by aa.Count + 3,
                // throwing if it is missing; for example, 5 definitions give StupidDynamic_8. The
                // instance is only used to find the vN property, whose getter is then called on
                // the bound item.
                Type p = Type.GetType("CyvaVel.Core.StupidDynamic_" + (aa.Count + 3) + ",CyvaVel.Core", true);
                object o = Activator.CreateInstance(p);

                object v = o.GetType().GetProperty(props).GetValue((value as BindingGroup).Items[0], null);
                // A required value of true fails on a null value or one whose text is blank; null
                // or false skips this check.
                if (aa[i].required != null)
                {
                    if (aa[i].required == true)
                    {
                        if (v == null || (string.IsNullOrWhiteSpace(v.ToString())))
                        {
                            return new ValidationResult(false, aa[i].eName + " required");
                        }
                    }
                }
                //v not null
                if (!string.IsNullOrWhiteSpace(aa[i].validator) && v != null && !(string.IsNullOrWhiteSpace(v.ToString())))
                {
                    // The validator pattern is applied only to non-blank values, so an empty
                    // optional field passes. IsMatch searches anywhere in the text unless the
                    // pattern itself adds ^ and $.
                    Regex ntemptyreg = new Regex(aa[i].validator ?? "");
                    if (!ntemptyreg.IsMatch(v.ToString()))
                    {
                        return new ValidationResult(false, aa[i].eName + " not valid");
                    }
                }            
            }            
            // Reached only when every definition passes; the first definition that fails decides
            // the message.
            return ValidationResult.ValidResult;
        }
    }

    public class RoleViewValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            RoleView i0 = (value as BindingGroup).Items[0] as RoleView;
            // RoleName must be an identifier of 2–50 characters. Description is optional, and r2
            // accepts any text up to 256 characters.
            Regex r1 = new Regex("^[a-z_][a-z_0-9]{1,49}$", RegexOptions.IgnoreCase);//英文
            Regex r2 = new Regex("^[\\s\\S]{0,256}$", RegexOptions.IgnoreCase); //描述
            if (string.IsNullOrWhiteSpace(i0.RoleName) || !r1.IsMatch(i0.RoleName))
            {
                return new ValidationResult(false, "长度（2-50）非空格字符");
            }
            if (!string.IsNullOrWhiteSpace(i0.Description) && !r2.IsMatch(i0.Description))
            {
                return new ValidationResult(false, "长度（2-50）非空格字符");
            }
            return ValidationResult.ValidResult;
        }
    }

    public class UserViewDTOValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            UserViewDTO i0 = (value as BindingGroup).Items[0] as UserViewDTO;
            // A null item, or one of a different type, passes without checks.
            if (i0 == null)
            {
                return ValidationResult.ValidResult; 
            }
            // UserName is an identifier of 2–41 characters. xingming must be 1–50 characters and
            // Password 3–50 characters, neither containing whitespace or an apostrophe, so
            // "o'neil" fails both.
            Regex r1 = new Regex("^[a-z_][a-z_0-9]{1,40}$", RegexOptions.IgnoreCase);//英文
            Regex r2 = new Regex("^[^'\\s]{1,50}$", RegexOptions.IgnoreCase);//中文
            Regex r3 = new Regex("^[^'\\s]{3,50}$", RegexOptions.IgnoreCase);
            if (string.IsNullOrWhiteSpace(i0.UserName) || !r1.IsMatch(i0.UserName))
            {
                return new ValidationResult(false, "长度（2-50）非空格字符");
            }
            if (string.IsNullOrWhiteSpace(i0.xingming) || !r2.IsMatch(i0.xingming))
            {
                return new ValidationResult(false, "长度（2-50）非空格字符");
            }
            if (string.IsNullOrWhiteSpace(i0.Password) || !r3.IsMatch(i0.Password))
            {
                return new ValidationResult(false, "长度（2-50）非空格字符");
            }

            return ValidationResult.ValidResult;
        }
    }


    public class CooStatusDTOValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            CooStatusDTO i0 = (value as BindingGroup).Items[0] as CooStatusDTO;
            // statusName is optional; when given, it must be 2–50 characters with no apostrophe or
            // colon, and spaces are allowed.
            Regex r1 = new Regex("^[^':]{2,50}$", RegexOptions.IgnoreCase);//中文名
            Regex r2 = new Regex("^\\d+$", RegexOptions.IgnoreCase);
            if (!string.IsNullOrWhiteSpace(i0.statusName) && !r1.IsMatch(i0.statusName))
            {
                return new ValidationResult(false, "长度（2-50）非空格字符");
            }
            // statusOrder may be null; otherwise it must be zero or greater.
            if (i0.statusOrder != null)
            {
                if (i0.statusOrder.Value < 0)
                {
                    return new ValidationResult(false, "长度（2-50）非空格字符");
                }

            }
           
            return ValidationResult.ValidResult;
        }
    }


    public class CooTagAuthDTOValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            CooTagAuthDTO i0 = (value as BindingGroup).Items[0] as CooTagAuthDTO;
            // tagName and tagNote are both required, each 1–255 characters with no whitespace or
            // apostrophe.
            Regex r1 = new Regex("^[^'\\s]{1,255}$", RegexOptions.IgnoreCase);//中文名
            if (string.IsNullOrWhiteSpace(i0.tagName) || !r1.IsMatch(i0.tagName))
            {
                return new ValidationResult(false, "长度（2-50）非空格字符");
            }
            if (string.IsNullOrWhiteSpace(i0.tagNote) || !r1.IsMatch(i0.tagNote))
            {
                return new ValidationResult(false, "长度（2-50）非空格字符");
            }
            return ValidationResult.ValidResult;
        }
    }    
}
