/*
 * EF Core context for the queued document table. It makes sure the database exists on construction
 * and maps the document entity with its file name as the key.
 */
using Calnorel.AlcoAgent.Proxy.Domain;
using Microsoft.EntityFrameworkCore;
using System;
using System.Threading.Tasks;

namespace Calnorel.AlcoAgent.Proxy.Data
{
    public class AgentDataContext : DbContext
    {
        public DbSet<QueuedDocument> QueuedDocuments { get; set; }

        public AgentDataContext(DbContextOptions options) : base(options)
        {
            // EnsureCreated builds the schema from the current model only when the database is
            // missing and leaves an existing database as it is. It runs each time a context
            // instance is created.
            Database.EnsureCreated();
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);

            modelBuilder.Entity<QueuedDocument>(e =>
            {
                // FileName is the primary key, so two records with the same name cannot both be
                // stored.
                e.HasKey(p => p.FileName);
                e.Property(p => p.CreatedOn);
                e.Property(p => p.ContentType);
                e.Property(p => p.IsIncoming);
                e.Property(p => p.EgaisDocumentType);
                e.Property(p => p.Date);
                e.Property(p => p.ID);
                e.Property(p => p.ServerResponse);
            });
        }

        public async Task CreateTestData()
        {
            await Task.CompletedTask;
        }
    }
}
