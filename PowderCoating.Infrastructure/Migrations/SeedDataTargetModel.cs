using System;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace PowderCoating.Infrastructure.Migrations
{
    /// <summary>
    /// The part of the target model that the migrations' data operations need. The migrations have
    /// no Designer files, so without it EF does not know the column types of the PricingTiers and
    /// PlatformSettings rows that UpdateData, InsertData and DeleteData write, and cannot turn those
    /// operations into SQL.
    /// </summary>
    internal static class SeedDataTargetModel
    {
        public static void Build(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity("PowderCoating.Core.Entities.PricingTier", b =>
            {
                b.Property<int>("Id")
                    .HasColumnType("int");

                b.Property<DateTime>("CreatedAt")
                    .HasColumnType("datetime2");

                b.HasKey("Id");

                b.ToTable("PricingTiers");
            });

            modelBuilder.Entity("PowderCoating.Core.Entities.PlatformSetting", b =>
            {
                b.Property<int>("Id")
                    .HasColumnType("int");

                b.Property<string>("Key")
                    .HasMaxLength(200)
                    .HasColumnType("nvarchar(200)");

                b.Property<string>("Value")
                    .HasColumnType("nvarchar(max)");

                b.Property<string>("Label")
                    .HasColumnType("nvarchar(max)");

                b.Property<string>("Description")
                    .HasColumnType("nvarchar(max)");

                b.Property<string>("GroupName")
                    .HasColumnType("nvarchar(max)");

                b.HasKey("Id");

                b.ToTable("PlatformSettings");
            });
        }
    }
}
