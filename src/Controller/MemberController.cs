/*
 * Sits between the ASP.NET pages and the shared DAO singleton: it validates member input, turns
 * DAO results into Danish user messages, and passes invoice and subscription calls straight
 * through. The add and edit methods gather every failed field check into one message string
 * separated by <br />, and they touch the database only when all checks pass; otherwise that
 * string is the result. Most public methods catch exceptions and log them under the "Controller"
 * tag, then either return the exception message or rethrow. Callers must therefore tell status
 * words such as "approved" apart from error text. Accept and decline first look up the approver's
 * member type and refuse unless it is "Bestyrelse".
 */
using System;
using System.Collections.Generic;
using System.Net.Mail;
using System.Web;
using Membersystem.Model;

namespace Membersystem.Controller
{
    public class MemberController
    {
        /// <summary>
        /// Every controller instance uses the one DAO.Instance, and the pages keep their controller
        /// in a static field, so one controller and one DAO serve all requests.
        /// </summary>
        private readonly DAO _dao = DAO.Instance;

        /// <summary>
        /// Returns "approved" after inserting the member and its subscription, "email already used"
        /// when the email exists, the gathered validation text when any check fails, or an
        /// exception message. Position is the only field with no check and may be null.
        /// </summary>
        public string AddMember(string name, string email, string birthday, string phone, string address, string city,
            string zipCode, string memberType, string approvedBy, string position)
        {
            try
            {
                // validMember turns false on any failed check, but the checks keep running so the
                // user sees every problem in one message.
                var validMember = true;
                var errorMessage = "";

                if (string.IsNullOrWhiteSpace(name))
                {
                    errorMessage += "Navn må ikke være tomt<br />";
                    validMember = false;
                }
                if (string.IsNullOrWhiteSpace(email))
                {
                    errorMessage += "E-mail må ikke være tomt<br />";
                    validMember = false;
                }
                else if (!IsValidEmail(email))
                {
                    errorMessage += "E-mail er ikke godkendt<br />";
                    validMember = false;
                }
                if (string.IsNullOrWhiteSpace(birthday))
                {
                    errorMessage += "Fødselsdag må ikke være tomt<br />";
                    validMember = false;
                }
                if (string.IsNullOrWhiteSpace(phone))
                {
                    errorMessage += "Telefon må ikke være tomt<br />";
                    validMember = false;
                }
                if (string.IsNullOrWhiteSpace(address))
                {
                    errorMessage += "Adresse må ikke være tomt<br />";
                    validMember = false;
                }
                if (string.IsNullOrWhiteSpace(city))
                {
                    errorMessage += "By må ikke være tomt<br />";
                    validMember = false;
                }
                // The zip code checks stop at the first failure: blank, then a length other than
                // 4, then not parseable as an int. For example, "12a4" passes the length test and
                // fails TryParse.
                if (string.IsNullOrWhiteSpace(zipCode))
                {
                    errorMessage += "Postnummer må ikke være tomt<br />";
                    validMember = false;
                }
                else if (zipCode.Length != 4)
                {
                    errorMessage += "Postnummer skal have 4 tal<br />";
                    validMember = false;
                }
                else
                {
                    int number;
                    if (!int.TryParse(zipCode, out number))
                    {
                        errorMessage += "Postnummer skal kun indeholde nummer<br />";
                        validMember = false;
                    }
                }
                if (string.IsNullOrWhiteSpace(memberType))
                {
                    errorMessage += "Medlems type må ikke være tomt<br />";
                    validMember = false;
                }
                if (string.IsNullOrWhiteSpace(approvedBy))
                {
                    errorMessage += "Godkendt af må ikke være tomt<br />";
                    validMember = false;
                }

                if (validMember)
                {
                    // Birthday is only checked for blankness above. Convert.ToDateTime parses it
                    // with the current culture and throws on text it cannot read; the catch then
                    // returns that exception message.
                    var dateConv = Convert.ToDateTime(birthday);

                    var member = new Member(name, email, dateConv, phone, address, city, zipCode, memberType, approvedBy)
                    {
                        Position = position
                    };
                    // The duplicate-email check runs after validation and before the insert, so a
                    // duplicate never reaches AddMember.
                    if (_dao.IsEmailUsed(member.Email))
                    {
                        return "email already used";
                    }
                    else
                    {
                        // The id returned by the insert is needed to create the subscription. If
                        // AddSubscibtion throws, the catch returns its message even though
                        // AddMember has already run.
                        int id = _dao.AddMember(member);
                        _dao.AddSubscibtion(id);
                    }
                    return "approved";
                }
                return errorMessage;
            }
            catch (Exception e)
            {
                // Any exception, including an unparseable birthday, is logged and its message
                // returned as the result string.
                ExceptionUtility.LogException(e, "Controller");
                return e.Message;
            }
        }

        /// <summary>
        /// MailAddress's constructor throws on text it cannot parse, including null or empty text,
        /// so true only means the syntax is accepted; delivery is not checked.
        /// </summary>
        private bool IsValidEmail(string email)
        {
            try
            {
                var addr = new MailAddress(email);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// On failure it returns "Error: " plus the message instead of throwing, so a caller
        /// comparing the result with a type name such as "Bestyrelse" simply sees no match.
        /// </summary>
        public string GetMemberType(string email)
        {
            try
            {
                return _dao.GetMemberType(email);
            }
            catch (Exception e)
            {
                ExceptionUtility.LogException(e, "Controller");
                return ("Error: " + e.Message);
            }
        }

        /// <summary>
        /// Logs and rethrows. The pages treat a null result as "member not found".
        /// </summary>
        public Member GetMemberObject(string email)
        {
            try
            {
                return _dao.GetMember(email);
            }
            catch (Exception e)
            {
                ExceptionUtility.LogException(e, "Controller");
                throw;
            }
        }

        public Member GetMemberObject(int id)
        {
            try
            {
                return _dao.GetMember(id);
            }
            catch (Exception e)
            {
                ExceptionUtility.LogException(e, "Controller");
                throw;
            }
        }

        /// <summary>
        /// Flattens a member into strings for display and returns null, not an empty dictionary,
        /// when no member matches. Birthday uses ToShortDateString, so its format follows the
        /// server's current culture.
        /// </summary>
        public Dictionary<string, string> GetMember(string email)
        {
            var memberDictionary = new Dictionary<string, string>();
            try
            {
                var member = _dao.GetMember(email);
                if (member == null) return null;
                memberDictionary["Id"] = member.Id.ToString();
                memberDictionary["Name"] = member.Name;
                memberDictionary["Email"] = member.Email;
                var birthday = member.Birthday.ToShortDateString();
                memberDictionary["Birthday"] = birthday;
                memberDictionary["Phone"] = member.Phone;
                memberDictionary["Address"] = member.Address;
                memberDictionary["City"] = member.City;
                memberDictionary["ZipCode"] = member.ZipCode;
                memberDictionary["MemberType"] = member.MemberType;
                memberDictionary["Position"] = member.Position;
            }
            catch (Exception e)
            {
                ExceptionUtility.LogException(e, "Controller");
                throw;
            }
            return memberDictionary;
        }

        /// <summary>
        /// Runs the same field checks as AddMember plus a non-blank id, but has no approver check
        /// and no duplicate-email check. The member is built without an approver, and the DAO's
        /// EditMember string is returned unchanged.
        /// </summary>
        public string EditProfile(string id, string iName, string iEmail, string iBirthday, string iPhone,
            string iAddress, string iCity, string iZipCode, string iMemberType, string position)
        {
            try
            {
                var validMember = true;
                var errorMessage = "";

                if (string.IsNullOrWhiteSpace(id))
                {
                    errorMessage += "Id må ikke være tomt<br />";
                    validMember = false;
                }
                if (string.IsNullOrWhiteSpace(iName))
                {
                    errorMessage += "Navn må ikke være tomt<br />";
                    validMember = false;
                }
                if (string.IsNullOrWhiteSpace(iEmail))
                {
                    errorMessage += "E-mail må ikke være tomt<br />";
                    validMember = false;
                }
                else if (!IsValidEmail(iEmail))
                {
                    errorMessage += "E-mail er ikke godkendt<br />";
                    validMember = false;
                }
                if (string.IsNullOrWhiteSpace(iBirthday))
                {
                    errorMessage += "Fødselsdag må ikke være tomt<br />";
                    validMember = false;
                }
                if (string.IsNullOrWhiteSpace(iPhone))
                {
                    errorMessage += "Telefon må ikke være tomt<br />";
                    validMember = false;
                }
                if (string.IsNullOrWhiteSpace(iAddress))
                {
                    errorMessage += "Adresse må ikke være tomt<br />";
                    validMember = false;
                }
                if (string.IsNullOrWhiteSpace(iCity))
                {
                    errorMessage += "By må ikke være tomt<br />";
                    validMember = false;
                }
                if (string.IsNullOrWhiteSpace(iZipCode))
                {
                    errorMessage += "Postnummer må ikke være tomt<br />";
                    validMember = false;
                }
                else if (iZipCode.Length != 4)
                {
                    errorMessage += "Postnummer skal have 4 tal<br />";
                    validMember = false;
                }
                else
                {
                    int number;
                    if (!int.TryParse(iZipCode, out number))
                    {
                        errorMessage += "Postnummer skal kun indeholde nummer<br />";
                        validMember = false;
                    }
                }
                if (string.IsNullOrWhiteSpace(iMemberType))
                {
                    errorMessage += "Medlemstype må ikke være tomt<br />";
                    validMember = false;
                }

                if (validMember)
                {
                    // DateTime.Parse throws on an unparseable birthday, and the catch below turns
                    // that into the returned message.
                    var member = new Member(iName, iEmail, DateTime.Parse(iBirthday), iPhone, iAddress, iCity, iZipCode,
                        iMemberType)
                    {
                        Position = position
                    };
                    return _dao.EditMember(id, member);
                }
                return errorMessage;
            }
            catch (Exception e)
            {
                ExceptionUtility.LogException(e, "Controller");
                return e.Message;
            }
        }

        /// <summary>
        /// For a blank email both messages are added, because IsValidEmail also fails on it. A DAO
        /// result other than "accepted" or "user not found" falls through and returns the empty
        /// errorMessage.
        /// </summary>
        public string ArchiveUser(string email)
        {
            try
            {
                var validMember = true;
                var errorMessage = "";

                if (string.IsNullOrWhiteSpace(email))
                {
                    errorMessage += "Email må ikke være tomt<br />";
                    validMember = false;
                }
                if (!IsValidEmail(email))
                {
                    errorMessage += "Email er ikke godkendt<br />";
                    validMember = false;
                }

                if (validMember)
                {
                    var result = _dao.ArchiveUser(email);
                    if (result.Equals("accepted"))
                    {
                        return "Brugeren blev ændret";
                    }
                    else if (result.Equals("user not found"))
                    {
                        return "Bruger er ikke fundet i databasen";
                    }
                }
                return errorMessage;
            }
            catch (Exception e)
            {
                ExceptionUtility.LogException(e, "Controller");
                return e.Message;
            }
        }

        /// <summary>
        /// Failures are rethrown as a new plain Exception that carries only the original message,
        /// so the original exception type and stack trace do not reach the caller.
        /// </summary>
        public List<Member> SearchMember(string name)
        {
            try
            {
                return _dao.SearchMember(name);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        public List<Member> GetNonActivatedMembers()
        {
            try
            {
                return _dao.GetNonActivatedMembers();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The permission gate runs before the try. GetMemberType already turns its own failures
        /// into an "Error: ..." string, which fails the comparison and refuses the request. Any DAO
        /// result other than "accepted" is reported as "user not found".
        /// </summary>
        public string AcceptUser(int userId, string approvedByEmail)
        {
            var type = GetMemberType(approvedByEmail);
            if (type != "Bestyrelse")
            {
                return "du må ikke godkende bruger";
            }
            try
            {
                var result = _dao.AcceptUser(userId, approvedByEmail);
                if (result == "accepted")
                {
                    return "Godkendt";
                }
                return "Bruger er ikke fundet";
            }
            catch (Exception e)
            {
                ExceptionUtility.LogException(e, "Controller");
                return e.Message;
            }
        }

        /// <summary>
        /// Uses the same board-only gate as AcceptUser. Here the approver's email is used only for
        /// the gate and is not passed to the DAO.
        /// </summary>
        public string DeclineUser(int userId, string approvedByEmail)
        {
            var type = GetMemberType(approvedByEmail);
            if (type != "Bestyrelse")
            {
                return "Du må ikke afvise bruger";
            }
            try
            {
                var result = _dao.DeclineUser(userId);
                if (result == "accepted")
                {
                    return "Afvist";
                }
                return "Bruger er ikke fundet";
            }
            catch (Exception e)
            {
                ExceptionUtility.LogException(e, "Controller");
                return e.Message;
            }
        }

        internal int NumberOfDeactivatedMembers()
        {
            return _dao.DeactivatedMembers();
        }

        /// <summary>
        /// int.Parse throws a FormatException on non-numeric zip text, and nothing here catches it.
        /// </summary>
        public string GetCity(string zip)
        {
            return _dao.GetCity(int.Parse(zip));
        }

        /// <summary>
        /// Looks up the member's subscription id first, then creates the invoice against it and
        /// returns the new invoice id. The price is passed as text.
        /// </summary>
        public string CreateInvoice(string memberId, string iPrice)
        {
            var subscribtionId = _dao.GetSubscribtion(memberId);
            var invoiceId = _dao.CreateInvoice(subscribtionId, iPrice);
            return invoiceId;
        }

        public string GetPrice(string memberType)
        {
            return _dao.GetPrice(memberType);
        }

        /// <summary>
        /// Marks the invoice paid, then extends the subscription by a year. Only the second call's
        /// result is returned.
        /// </summary>
        public bool PayInvoice(string invId, string subscibtionId)
        {
            _dao.PayInvoice(invId);
            return _dao.AddYearSubscribtion(subscibtionId);
        }

        public string DeleteInvoice(string invId)
        {
            return _dao.DeleteInvoice(invId);
        }

        public string GetMemberIdBySubNr(string subNr)
        {
            return _dao.GetMemberIdBySubNr(subNr);
        }

        public Dictionary<string, string> GetInvoiceInfo()
        {
            return _dao.GetInvoiceInfo();
        }

        public bool EditInvoiceInfo(string bankName, string regNr, string kontoNr, string phone, string address,
            string zipCode, string city, string message)
        {
            // The arguments reach the DAO in a different order from this method's parameters:
            // phone moves from after kontoNr to after city.
            return _dao.EditInvoiceInfo(bankName, regNr, kontoNr, address, zipCode, city, phone, message);
        }

        public void DeleteAllVerificationCodes()
        {
            _dao.DeleteAllVerificationCodes();
        }
    }
}
