using GallaTor.Domain.Authorization.StrongIds;
using Lordaren.InfraElevage.Process.DataModels;
using Lordaren.InfraElevage.Process.DTOs;
using Lordaren.InfraElevage.Process.StrongIds;
using Mapster;
using Serilog.Events;

namespace Lordaren.InfraElevage.Process.Mappings;

/// <summary>
/// Correspondances des jobs entre les réponses de l'API, les modèles et les demandes de fin.
/// </summary>
public sealed class JobMappingRegister : IRegister
{
	/// <inheritdoc />
	public void Register(TypeAdapterConfig config)
	{
		// LogLevel is cast to LogEventLevel, so the response's values must follow that enum's
		// numbering. A missing RunnerId stays null rather than becoming a wrapped default.
		config.NewConfig<JobResponse, Job>().MapWith(src => new Job
		{
			Id = new JobId(src.Id),
			JobTypeId = new JobTypeId(src.JobTypeId),
			UserCreation = new UserId(src.UserCreation),
			DtCreation = src.DtCreation,
			LogLevel = (LogEventLevel)src.LogLevel,
			Options = src.Options,
			MailIfSuccess = src.MailIfSuccess,
			MailIfFailure = src.MailIfFailure,
			RunnerId = src.RunnerId.HasValue ? new JobRunnerId(src.RunnerId.Value) : null,
			StartTime = src.StartTime,
			EndTime = src.EndTime,
			ResultCode = src.ResultCode,
			ResultMessage = src.ResultMessage,
		});

		// Same id wrapping and LogLevel cast, plus the type's name and priority and the creator's
		// login.
		config.NewConfig<JobViewResponse, JobView>().MapWith(src => new JobView
		{
			Id = new JobId(src.Id),
			JobTypeId = new JobTypeId(src.JobTypeId),
			JobTypeName = src.JobTypeName,
			JobTypePriority = src.JobTypePriority,
			UserCreation = new UserId(src.UserCreation),
			UserCreationLogin = src.UserCreationLogin,
			DtCreation = src.DtCreation,
			LogLevel = (LogEventLevel)src.LogLevel,
			Options = src.Options,
			StartTime = src.StartTime,
		});

		// Copies only the fields a view carries. Runner, end time, result and mail addresses keep
		// their defaults.
		config.NewConfig<JobView, Job>().MapWith(src => new Job
		{
			Id = src.Id,
			JobTypeId = src.JobTypeId,
			UserCreation = src.UserCreation,
			DtCreation = src.DtCreation,
			LogLevel = src.LogLevel,
			Options = src.Options,
			StartTime = src.StartTime,
		});

		// Code and message are passed in that order to the request constructor.
		config.NewConfig<JobResult, JobFinishRequest>().MapWith(src => new JobFinishRequest(src.Code, src.Message));
	}
}
