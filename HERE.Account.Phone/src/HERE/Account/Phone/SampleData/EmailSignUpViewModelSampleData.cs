/*
 * Presents fixed state for an email sign-up form. Each field pairs an error getter that always
 * returns NONE with a getter that builds a new anonymous object holding Value and IsValid, where
 * IsValid is computed from that field's error. Because every error is NONE, each IsValid comes out
 * true, and the overall Error is NONE too.
 */
using HERE.Account.Exceptions;
using HERE.Common;
using HERE.Account.ViewModels;
using System;
using System.Windows.Input;

namespace HERE.Account.Phone.SampleData
{
    internal class EmailSignUpViewModelSampleData
    {
        public InvalidValueField.ErrorType DateError
        {
            get
            {
                return InvalidValueField.ErrorType.NONE;
            }
        }

        /// <summary>
        /// Typed as object, so Value and IsValid are reachable only through reflection or dynamic
        /// access; Value is read from the clock on each call, so two reads differ.
        /// </summary>
        public object DateOfBirth
        {
            get
            {
                // IsValid trace: DateError is NONE, which is neither INVALID nor DATE_EMPTY, so
                // IsValid is true.
                return new
                {
                    Value = DateTimeOffset.Now,
                    IsValid = DateError != InvalidValueField.ErrorType.INVALID &&
                    DateError != InvalidValueField.ErrorType.DATE_EMPTY
                };
            }
        }

        public InvalidValueField.ErrorType EmailError
        {
            get
            {
                return InvalidValueField.ErrorType.NONE;
            }
        }

        public object Email
        {
            get
            {
                return new
                {
                    Value = "emaild@da.as",
                    IsValid = EmailError != InvalidValueField.ErrorType.EMAIL_EMPTY &&
                    EmailError != InvalidValueField.ErrorType.INVALID_FORMAT
                };
            }
        }

        public InvalidValueField.ErrorType FirstNameError
        {
            get
            {
                return InvalidValueField.ErrorType.NONE;
            }
        }

        public object FirstName
        {
            get
            {
                // Name fields treat only EMPTY as invalid, so any other error kind would still
                // leave IsValid true.
                return new { Value = "Test", IsValid = FirstNameError != InvalidValueField.ErrorType.EMPTY };
            }
        }

        public InvalidValueField.ErrorType LastNameError
        {
            get
            {
                return InvalidValueField.ErrorType.NONE;
            }
        }

        public object LastName
        {
            get
            {
                return new { Value = "Test2", IsValid = LastNameError != InvalidValueField.ErrorType.EMPTY };
            }
        }

        public InvalidValueField.ErrorType PasswordError
        {
            get
            {
                return InvalidValueField.ErrorType.NONE;
            }
        }

        public object Password
        {
            get
            {
                // Only PASSWORD_EMPTY and NOT_STRONG_ENOUGH make IsValid false; with NONE it is
                // true.
                return new
                {
                    Value = "",
                    IsValid = PasswordError != InvalidValueField.ErrorType.PASSWORD_EMPTY &&
                    PasswordError != InvalidValueField.ErrorType.NOT_STRONG_ENOUGH
                };
            }
        }

        public EmailSignUpViewModel.Errors Error
        {
            get
            {
                return EmailSignUpViewModel.Errors.NONE;
            }
        }

        public bool IsSigningUp { get; set; }

        public ICommand SignInCommand { get; set; }

        public DelegateCommand SignUpCommand { get; set; }
    }
}
