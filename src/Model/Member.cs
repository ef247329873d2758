/*
 * Holds one member's record as settable properties. The three constructors chain: each runs the
 * shorter one and then adds one value, first ApprovedBy and then Id.
 */
using System;

namespace Membersystem.Model
{
    public class Member
    {
        /// <summary>
        /// Stays 0 unless the ten-argument constructor or a caller sets it.
        /// </summary>
        public int Id { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public DateTime Birthday { get; set; }
        public string Phone { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string ZipCode { get; set; }
        public string MemberType { get; set; }
        public string ApprovedBy { get; set; }
        /// <summary>
        /// No constructor sets Position, so it stays null until assigned.
        /// </summary>
        public string Position { get; set; }

        public Member(string name, string email, DateTime birthday, string phone, string address, string city,
            string zipCode, string memberType)
        {
            Name = name;
            Email = email;
            Birthday = birthday;
            Phone = phone;
            Address = address;
            City = city;
            ZipCode = zipCode;
            MemberType = memberType;
        }

        /// <summary>
        /// ApprovedBy is null when the eight-argument constructor is used.
        /// </summary>
        public Member(string name, string email, DateTime birthday, string phone, string address, string city,
            string zipCode, string memberType, string approvedBy)
            : this(name, email, birthday, phone, address, city, zipCode, memberType)
        {
            ApprovedBy = approvedBy;
        }

        /// <summary>
        /// The only constructor that takes an Id, suited to rows that already have one.
        /// </summary>
        public Member(int id, string name, string email, DateTime birthday, string phone, string address,
            string city, string zipCode, string memberType, string approvedBy)
            : this(name, email, birthday, phone, address, city, zipCode, memberType, approvedBy)
        {
            Id = id;
        }
    }
}
