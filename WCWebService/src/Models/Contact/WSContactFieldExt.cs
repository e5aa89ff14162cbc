/*
 * Checks that each string in a WSContact's name, company, phone, URL, email, other, address,
 * instant-message and custom fields is shorter than 256 characters, and records a message line for
 * each value that is not. CheckFieldStringLength combines the group checkers with &=, so every
 * group runs and every failing value is reported, not just the first. Each group checker returns
 * true for a null or empty collection and passes one shared StringBuilder down to
 * CheckStringLength, which writes the messages. CheckNameFieldEmpty is a separate test that at
 * least one name exists and that no name is blank.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WCWebService.Models;

namespace WCWebService.Models.Contact
{
    internal static class WSContactFieldExt
    {
        /// <summary>
        /// The limit is exclusive: CheckStringLength accepts only lengths below it, so a
        /// 255-character value passes and a 256-character value fails.
        /// </summary>
        private const int _FieldMaxLength = 256; // the max length that we can support

        /// <summary>
        /// errorString is always assigned; it is empty when every field passes, and otherwise holds
        /// one line per value that is too long.
        /// </summary>
        public static bool CheckFieldStringLength(this WSContact src, out string errorString)
        {
            StringBuilder sb = new StringBuilder();
            bool checkOk = true;
            // For bool operands, &= evaluates its right side even when checkOk is already false,
            // so the later groups still run and still add their messages after an earlier failure.
            checkOk &= CheckNameField(src.Names, sb);
            checkOk &= CheckCompanyField(src.Companies, sb);

            checkOk &= CheckStringField(src.Phones, sb);
            
            checkOk &= CheckStringField(src.Urls, sb);
            checkOk &= CheckStringField(src.Emails, sb);
            checkOk &= CheckStringField(src.Others, sb);

            checkOk &= CheckAddressField(src.Addresses, sb);
            checkOk &= CheckInstantMessageField(src.InstantMessages, sb);
            checkOk &= CheckCustomFields(src.CustomFields, sb);

            errorString = sb.ToString();
            
            return checkOk;
        }

        /// <summary>
        /// Fails when there are no names at all, or when any name has both first and last name
        /// blank after trimming. A null name part counts as blank. Names is read without a null check.
        /// </summary>
        public static bool CheckNameFieldEmpty(this WSContact src)
        {
            StringBuilder sb = new StringBuilder();
            bool checkOk = true;
            var nameSet = src.Names;
            // An empty Names collection fails outright; the loop below then has nothing to check.
            if (nameSet.Count() <= 0)
            {
                checkOk = false;
            }

            // Example: one name with FirstName "  " and LastName null gives two empty trimmed
            // strings, so the result is false; a name with only a LastName passes.
            for (int i = 0; i < nameSet.Count(); i++)
            {
                var name = nameSet[i];
                if ((name.FirstName ?? String.Empty).Trim().Length == 0 && (name.LastName ?? String.Empty).Trim().Length == 0)
                {
                    checkOk = false;
                }
            }

            return checkOk;
        }


        private static bool CheckNameField(IEnumerable<WSNameField> fields, StringBuilder sb)
        {
            bool checkOk = true;            
            // A missing or empty group counts as valid and adds no message.
            if (fields == null || !fields.Any()) return checkOk;
            foreach (var field in fields)
            {
                checkOk &= CheckStringLength(field.FirstName, _FieldMaxLength, sb);
                checkOk &= CheckStringLength(field.MiddleName, _FieldMaxLength, sb);
                checkOk &= CheckStringLength(field.LastName, _FieldMaxLength, sb);
                checkOk &= CheckStringLength(field.Prefix, _FieldMaxLength, sb);
                checkOk &= CheckStringLength(field.Suffix, _FieldMaxLength, sb);
                checkOk &= CheckStringLength(field.PhoneticFirstName, _FieldMaxLength, sb);
                checkOk &= CheckStringLength(field.PhoneticLastName, _FieldMaxLength, sb);
            }
            return checkOk;
        }

        private static bool CheckCompanyField(IEnumerable<WSCompanyField> fields, StringBuilder sb)
        {
            bool checkOk = true;
            if (fields == null || !fields.Any()) return checkOk;
            foreach (var field in fields)
            {
                checkOk &= CheckStringLength(field.Name, _FieldMaxLength, sb);
                checkOk &= CheckStringLength(field.PhoneticName, _FieldMaxLength, sb);
                checkOk &= CheckStringLength(field.JobTitle, _FieldMaxLength, sb);
                checkOk &= CheckStringLength(field.Department, _FieldMaxLength, sb);
            }
            return checkOk;
        }

        private static bool CheckAddressField(IEnumerable<WSAddressField> fields, StringBuilder sb)
        {
            bool checkOk = true;
            if (fields == null || !fields.Any()) return checkOk;
            foreach (var field in fields)
            {
                checkOk &= CheckStringLength(field.Street, _FieldMaxLength, sb);
                checkOk &= CheckStringLength(field.City, _FieldMaxLength, sb);
                checkOk &= CheckStringLength(field.Country, _FieldMaxLength, sb);
                checkOk &= CheckStringLength(field.State, _FieldMaxLength, sb);
                checkOk &= CheckStringLength(field.Zip, _FieldMaxLength, sb);
                checkOk &= CheckStringLength(field.GPS, _FieldMaxLength, sb);
            }
            return checkOk;
        }

        private static bool CheckInstantMessageField(IEnumerable<WSInstantMessageField> fields, StringBuilder sb)
        {
            bool checkOk = true;
            if (fields == null || !fields.Any()) return checkOk;
            foreach (var field in fields)
            {
                checkOk &= CheckStringLength(field.User, _FieldMaxLength, sb);
                checkOk &= CheckStringLength(field.Service, _FieldMaxLength, sb);
            }
            return checkOk;
        }

        private static bool CheckCustomFields(IEnumerable<WSCustomField> fields, StringBuilder sb)
        {
            bool checkOk = true;
            if (fields == null || !fields.Any()) return checkOk;
            foreach (var field in fields)
            {
                checkOk &= CheckStringLength(field.StrValue, _FieldMaxLength, sb);
            }
            return checkOk;
        }

        private static bool CheckStringField(IEnumerable<WSStringField> fields, StringBuilder sb)
        {
            bool checkOk = true;
            if (fields == null || !fields.Any()) return checkOk;
            foreach (var field in fields)
            {
                checkOk &= CheckStringLength(field.StrValue, _FieldMaxLength, sb);
            }
            return checkOk;
        }

        private static bool CheckStringLength(String srcString, int maxLength, StringBuilder sb)
        {
            // Null or empty strings always pass, so optional parts that are left unset never fail
            // the length check.
            if (String.IsNullOrEmpty(srcString))
            {
                return true;
            }

            bool checkOk = false;
            int length = srcString.Length;
            // Example: a 300-character Street gives 300 < 256, which is false, so a line "<street>
            // exceeds the limit of 256." is appended, containing the full value.
            checkOk = (length < maxLength);
            if(!checkOk)
            {
                sb.AppendLine(String.Format("{0} exceeds the limit of {1}.", srcString, maxLength));
            }

            return checkOk;
        }


    }
}
