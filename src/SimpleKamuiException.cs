/*
 * Defines the exceptions raised by the simple implementation, all derived from KamuiException. The
 * activity-bound subclasses carry the SimpleActivity involved, and the skill-master one also
 * carries the SimpleRequirement. Both values pass through serialization under the keys "Activity"
 * and "Requirement": GetObjectData writes them and the serialization constructors read them back,
 * so each class's writer and reader must use the same key. Each message starts with the class's
 * public MessageBase constant and is followed by the activity and, where present, the
 * requirement's resource.
 */
using System;
using System.Runtime.Serialization;
using ZalriTra.Kamui.Exceptions;

namespace ZalriTra.Kamui.Simple
{
    /// <summary>
    /// 簡易実装で発生した例外
    /// </summary>
    [Serializable]
    public class SimpleKamuiException : KamuiException
    {
        /// <summary>
        /// Construction is internal, so only code in this assembly can raise these exceptions; the
        /// public constructor exists only for deserialization.
        /// </summary>
        internal SimpleKamuiException(string message) : base(message) { }

        internal SimpleKamuiException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// 逆シリアル化使用。
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public SimpleKamuiException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// シリアル化データを設定する。
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    }

    /// <summary>
    /// 簡易実装で発生した例外（計画作業に関連付けが必要な場合）
    /// </summary>
    [Serializable]
    public class SimpleKamuiActivityException : SimpleKamuiException
    {
        /// <summary>
        /// 作業
        /// </summary>
        internal SimpleActivity Activity { get; }

        /// <summary>
        /// Activity is get-only, so this constructor and the deserialization constructor are the
        /// only places it is assigned.
        /// </summary>
        internal SimpleKamuiActivityException(string message, SimpleActivity activity) : base(message) { Activity = activity; }

        /// <summary>
        /// 逆シリアル化使用。
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public SimpleKamuiActivityException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Reads the same key that GetObjectData writes; the as cast yields null rather than
            // throwing when the stored object is not a SimpleActivity.
            Activity = info.GetValue("Activity", typeof(SimpleActivity)) as SimpleActivity;
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Added after the base data so that a deserialized copy keeps its activity; binary
            // serialization needs SimpleActivity to be serializable whenever a value is present.
            info.AddValue("Activity", Activity);
        }
    }

    /// <summary>
    /// 簡易実装で発生した例外（スキルマスタが存在しない場合）
    /// </summary>
    [Serializable]
    public class SimpleSkillMasterNotFoundException : SimpleKamuiActivityException
    {
        /// <summary>
        /// エラーメッセージ
        /// </summary>
        public const string MessageBase = "スキルマスタが見付かりません";

        /// <summary>
        /// 必要資源
        /// </summary>
        internal SimpleRequirement Requirement { get; private set; }

        /// <summary>
        /// The message is MessageBase, a full-width colon, the activity's ToString, a colon, then
        /// the requirement's resource. requirement is dereferenced while the message is built, so a
        /// null requirement throws NullReferenceException before the base constructor runs.
        /// </summary>
        internal SimpleSkillMasterNotFoundException(SimpleActivity activity, SimpleRequirement requirement) :
            base($"{MessageBase}：{activity}:{requirement.Resource}", activity)
        {
            Requirement = requirement;
        }

        /// <summary>
        /// 逆シリアル化使用。
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public SimpleSkillMasterNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Restores the requirement under the key written by GetObjectData below; a missing or
            // mismatched object becomes null through the as cast.
            Requirement = info.GetValue("Requirement", typeof(SimpleRequirement)) as SimpleRequirement;
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Requirement", Requirement);
        }
    }

    /// <summary>
    /// 簡易実装で発生した例外（作業内容必要資源が複数存在する場合）
    /// </summary>
    [Serializable]
    public class SimpleMultipleWorkContentsRequirementsException : SimpleKamuiActivityException
    {
        /// <summary>
        /// エラーメッセージ
        /// </summary>
        public const string MessageBase = "作業内容必要資源が複数あります";

        /// <summary>
        /// Holds no data beyond the activity, so the inherited serialization members are enough;
        /// the same holds for the classes below.
        /// </summary>
        internal SimpleMultipleWorkContentsRequirementsException(SimpleActivity activity) : base($"{MessageBase}：{activity}", activity) { }
    }

    /// <summary>
    /// 簡易実装で発生した例外（スキル資源の必要資源と作業内容必要資源が存在する場合）
    /// </summary>
    [Serializable]
    public class SimpleSkillAndWorkContentsRequirementsException : SimpleKamuiActivityException
    {
        /// <summary>
        /// エラーメッセージ
        /// </summary>
        public const string MessageBase = "スキル資源の必要資源と作業内容必要資源があります";

        internal SimpleSkillAndWorkContentsRequirementsException(SimpleActivity activity) : base($"{MessageBase}：{activity}", activity) { }
    }

    /// <summary>
    /// 簡易実装で発生した例外（作業内容必要資源とトータル必要資源が存在する場合）
    /// </summary>
    [Serializable]
    public class SimpleWorkContentsAndTotalRequirementException : SimpleKamuiActivityException
    {
        /// <summary>
        /// エラーメッセージ
        /// </summary>
        public const string MessageBase = "作業内容必要資源とトータル必要資源が混在しています";

        internal SimpleWorkContentsAndTotalRequirementException(SimpleActivity activity) : base($"{MessageBase}：{activity}", activity) { }
    }

    /// <summary>
    /// 簡易実装で発生した例外（作業内容必要資源とスプリット必要資源が存在する場合）
    /// </summary>
    [Serializable]
    public class SimpleWorkContentsAndSplitException : SimpleKamuiActivityException
    {
        /// <summary>
        /// エラーメッセージ
        /// </summary>
        public const string MessageBase = "作業内容必要資源とスプリット必要資源が混在しています";

        internal SimpleWorkContentsAndSplitException(SimpleActivity activity) : base($"{MessageBase}：{activity}", activity) { }
    }
}
