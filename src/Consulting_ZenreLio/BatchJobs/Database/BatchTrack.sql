CREATE TABLE batch_proctrack
(
   proc_id           INTEGER,
   host_name         VARCHAR(64),
   user_name         VARCHAR(64),
   workflow_name     VARCHAR(64),
   current_task_name VARCHAR(64)
);

CREATE TABLE batch_tasktrack
(
   task_id           INTEGER,
   task_name         VARCHAR(64),
   workflow_name     VARCHAR(64),
   status            VARCHAR(16),
   start_time        VARCHAR(32),
   end_time          VARCHAR(32)
);
