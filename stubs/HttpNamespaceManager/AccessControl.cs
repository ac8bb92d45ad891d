// Remplace la bibliothèque HttpNamespaceManager.Lib (partie AccessControl), qu'aucun registre ne sert :
// seuls les membres qu'emploie VitalZenConfigurator, le travail sur les SID et le SDDL étant confié à .NET Framework.
using System;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Security.Principal;

namespace HttpNamespaceManager.Lib.AccessControl
{
    /// <summary>
    /// Types d'entrée, valeurs de Windows
    /// </summary>
    public enum AceType
    {
        /// <summary>
        /// This stub names only AccessAllowed, whereas Windows also numbers access-denied and audit
        /// ACE types. FromSddl casts those in as unnamed values.
        /// </summary>
        AccessAllowed = 0
    }

    /// <summary>
    /// Droits d'une entrée, valeurs de Windows
    /// </summary>
    [Flags]
    public enum AceRights : uint
    {
        /// <summary>
        /// Only GenericWrite is named, unlike the Windows generic rights, which also include
        /// GenericRead, GenericExecute and GenericAll.
        /// </summary>
        GenericWrite = 0x40000000
    }

    /// <summary>
    /// SID connus, numérotation de Windows
    /// </summary>
    public enum WELL_KNOWN_SID_TYPE
    {
        /// <summary>
        /// Only WinWorldSid is named, while Windows numbers many well-known SIDs from WinNullSid =
        /// 0.
        /// </summary>
        WinWorldSid = 1
    }

    public class SecurityIdentity
    {
        internal SecurityIdentifier m_sid;

        internal SecurityIdentity(SecurityIdentifier sid)
        {
            m_sid = sid;
        }

        public static SecurityIdentity SecurityIdentityFromWellKnownSid(WELL_KNOWN_SID_TYPE sidType)
        {
            return new SecurityIdentity(new SecurityIdentifier((WellKnownSidType)sidType, null));
        }

        public static SecurityIdentity SecurityIdentityFromName(string name)
        {
            return new SecurityIdentity((SecurityIdentifier)new NTAccount(name).Translate(typeof(SecurityIdentifier)));
        }

        public static bool operator ==(SecurityIdentity a, SecurityIdentity b)
        {
            return Equals(a, b);
        }

        public static bool operator !=(SecurityIdentity a, SecurityIdentity b)
        {
            return !Equals(a, b);
        }

        public override bool Equals(object obj)
        {
            SecurityIdentity other = obj as SecurityIdentity;
            return !ReferenceEquals(other, null) && m_sid == other.m_sid;
        }

        public override int GetHashCode()
        {
            return m_sid.GetHashCode();
        }
    }

    public class AccessControlEntry
    {
        public AceType AceType { get; set; }

        public SecurityIdentity AccountSID { get; private set; }

        public AceRights Rights { get; private set; }

        public AccessControlEntry(SecurityIdentity account)
        {
            AccountSID = account;
        }

        public void Add(AceRights rights)
        {
            Rights |= rights;
        }
    }

    public class AccessControlList : List<AccessControlEntry>
    {
    }

    public class SecurityDescriptor
    {
        public AccessControlList DACL { get; set; }

        /// <summary>
        /// Lit la DACL d'un descripteur SDDL, tel que http.sys le rend
        /// </summary>
        internal static SecurityDescriptor FromSddl(string sddl)
        {
            SecurityDescriptor descriptor = new SecurityDescriptor();
            descriptor.DACL = new AccessControlList();
            RawSecurityDescriptor raw = new RawSecurityDescriptor(sddl);
            if (raw.DiscretionaryAcl != null)
            {
                foreach (GenericAce ace in raw.DiscretionaryAcl)
                {
                    CommonAce commonAce = ace as CommonAce;
                    if (commonAce != null)
                    {
                        AccessControlEntry entry = new AccessControlEntry(new SecurityIdentity(commonAce.SecurityIdentifier));
                        entry.AceType = (AceType)commonAce.AceQualifier;
                        entry.Add((AceRights)commonAce.AccessMask);
                        descriptor.DACL.Add(entry);
                    }
                }
            }
            return descriptor;
        }

        /// <summary>
        /// Ecrit la DACL en SDDL, tel que http.sys l'attend
        /// </summary>
        internal string ToSddl()
        {
            RawAcl acl = new RawAcl(GenericAcl.AclRevision, DACL.Count);
            foreach (AccessControlEntry entry in DACL)
            {
                acl.InsertAce(acl.Count, new CommonAce(AceFlags.None, (AceQualifier)entry.AceType, (int)entry.Rights, entry.AccountSID.m_sid, false, null));
            }
            return new RawSecurityDescriptor(ControlFlags.DiscretionaryAclPresent, null, null, null, acl).GetSddlForm(AccessControlSections.Access);
        }
    }
}
